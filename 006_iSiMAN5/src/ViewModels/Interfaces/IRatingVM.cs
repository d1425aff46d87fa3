namespace iSiMAN5.ViewModels.Interfaces
{
    /// <summary>
    /// Rating Viewmodel interface to be used in countreading and differently typed but sharing the base functionalities
    /// </summary>
    public interface IRatingVM
    {
        /// <summary>
        /// Value representing the current rating value
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Method used for retrivieing to each ratinggroup a different label
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string GetLabel(int index);

        /// <summary>
        /// Method used for retrieving a different description for the individual ratings
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string GetDescription(int index);

        /// <summary>
        /// Indicates whether this viewmodel is currently visible or not
        /// </summary>
        bool IsVisible { get; }
    }
}
