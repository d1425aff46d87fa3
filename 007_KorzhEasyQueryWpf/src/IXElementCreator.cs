/*
 * A factory registered with XElement.Register: XElement.Create returns Create() for a value
 * editor XML tag equal to TagName.
 */
namespace Korzh.EasyQuery.Wpf {
    public interface IXElementCreator {
        string TagName { get; }

        XElement Create();
    }
}
