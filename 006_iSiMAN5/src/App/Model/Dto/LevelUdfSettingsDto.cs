namespace iSiMAN5.App.Model.Dto
{
    using iSiMAN5.App.Model.Base;
    using iSiMAN5.Data.Models;

    /// <summary>
    /// This class implements the DTO attributes for the LevelUdfSettings class.
    /// </summary>
    public class LevelUdfSettingsDto : UdfSettingsDto<LevelUdfSettings>
    {
        #region "Constructors"

        /// <summary>
        /// Creates the instance of the DTO based on the passed model object.
        /// </summary>
        /// <param name="udfSettings">The LevelUdfSettings model object to use as a source data.</param>
        public LevelUdfSettingsDto(LevelUdfSettings udfSettings) : base(udfSettings)
        {
        }

        #endregion
    }
}
