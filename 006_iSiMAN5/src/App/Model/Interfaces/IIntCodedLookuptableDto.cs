/*
 * Lookup entry identified by an integer code, with a description.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    internal interface IIntCodedLookuptableDto
    {
        int Code { get; set; }
        string Description { get; set; }
    }
}
