namespace iSiMAN5.App.Model.Interfaces
{
    using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
    using iSiMAN5.ViewModels.Interfaces;
    using iSiMAN5.App.Model.Settings.Map;
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Tab viewmodel for the Layeredit view of the map application.
    /// </summary>
    public interface ILayerEditTab : INotifyPropertyChanged, IChild<LayerEditViewModel>
    {
        /// <summary>
        /// The title shown in the list for selectable tabs.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The source type of the tab.
        /// </summary>
        LayerSource SourceType { get; }

        /// <summary>
        /// Indicator whether the tab is in a valid state to be saved.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Whether the tab has been loaded.
        /// </summary>
        bool Loaded { get; }

        /// <summary>
        /// Save method will cancel creating new instances when <see cref="Loaded"/> is false.
        /// 
        /// NOTE: In this case it will also return the layer unchanged (Or null in default)
        /// </summary>
        /// <returns>Returns the saved model interal used/saved or null when invalid</returns>
        BaseLayer Save(bool clone=false);

        /// <summary>
        /// Used for setting/initializing this tab with the given layer in the constructor.
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        Task Init(BaseLayer layer);
    }
}
