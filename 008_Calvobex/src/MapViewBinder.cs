using System;
using Calvobex.GoogleMap.Maps.WindowsForms;

internal class MapViewBinder
{
    #region Fields

    private readonly StringBoolEventHandler _contentSetter;
    private readonly KeyedIndexNotifier _mapRenderer;
    private readonly StringBoolEventHandler _secondaryContentSetter;

    protected internal readonly Map HostMap;
    protected internal readonly WinFormsMapBridge Base;
    protected internal readonly CacheEntry Options;

    #endregion //Fields

    #region Properties

    internal string PrimaryText
    {
        get => Base.FeatureStore.Title;
        set => Base.FeatureStore.Title = value;
    }

    internal string SecondaryText
    {
        get => Base.FeatureStore.Description;
        set => Base.FeatureStore.Description = value;
    }

    #endregion //Properties

    #region Constructors

    internal MapViewBinder(Map map, WinFormsMapBridge bridge, CacheEntry options)
    {
        _contentSetter = new StringBoolEventHandler(SetContent);
        _mapRenderer = new KeyedIndexNotifier(RenderMap);
        _secondaryContentSetter = new StringBoolEventHandler(SetSecondaryContent);

        HostMap = map;
        Base = bridge;
        Options = options;

        Base.Surface.Selected += OnPinSelected;
        Base.Surface.Moved += OnFeatureStatusChanged;
        Base.Surface.Hovered += OnPinReleased;
        Base.Surface.Dragged += OnPinDragged;
    }

    #endregion //Constructors

    #region Methods

    #region Primary content

    private void ShowMessage(string text, bool visible)
    {
        if (HostMap.IsUsable())
        {
            HostMap.BeginInvoke(_contentSetter, new object[] { text, visible });
        }
    }

    private void SetContent(string text, bool visible)
    {
        HostMap.Browser.DocumentText = text;
        HostMap.Overlay.Visible = visible;
    }

    private void ShowMap(string key, int index)
    {
        if (HostMap.IsUsable())
        {
            HostMap.BeginInvoke(_mapRenderer, new object[] { key, index });
        }
    }

    private void RenderMap(string key, int index)
    {
        var flags = new NetworkFlags
        {
            IsOnline = HostMap.DataLayerService.TrafficLayerEnable,
            HasLocalAccess = HostMap.DataLayerService.BicyclingLayerEnable,
            HasInternet = HostMap.DataLayerService.TransitLayerEnable
        };

        var status = Base.Surface.Owner;

        if ((int)status == ResourceTable.GetInt(19) || (int)status == ResourceTable.GetInt(6))
        {
            SetContent(MapHtmlBuilder.BuildMapScript(HostMap, flags, false, key, Options, index), false);
            return;
        }

        if ((int)status == ResourceTable.GetInt(17))
        {
            SetContent(MapHtmlBuilder.BuildMapScript(HostMap, flags, true, key, Options, index), true);
            return;
        }

        SetContent(MessageRenderer.RenderFourth(Options), true);
    }

    private void OnPinSelected(object sender, PinEventArgs e)
    {
        ShowMessage(MessageRenderer.RenderSecond(Options), true);
    }

    private void OnFeatureStatusChanged(object sender, FeatureEventArgs e)
    {
        if (e.State != Base.Surface.Owner)
        {
            ShowMessage(MessageRenderer.RenderFourth(Options), true);
            return;
        }

        switch (e.State)
        {
            case CacheStatus.Loading:
                ShowMessage(MessageRenderer.RenderFifth(Options), true);
                break;
            case CacheStatus.OnlineReady:
            case CacheStatus.CachedReady:
            case CacheStatus.OfflineReady:
                ShowMap(e.Name, e.Offset);
                break;
            case CacheStatus.OnlineTimedOut:
                ShowMessage(MessageRenderer.RenderTenth(Options), true);
                break;
            case CacheStatus.CachedExpired:
                ShowMessage(MessageRenderer.RenderEleventh(Options), true);
                break;
            case CacheStatus.OnlineFailed:
            case CacheStatus.CachedFailed:
                ShowMessage(MessageRenderer.RenderSixth(Options), true);
                break;
            case CacheStatus.OnlineDenied:
            case CacheStatus.CachedDenied:
                ShowMessage(MessageRenderer.RenderNinth(Options), true);
                break;
            case CacheStatus.OfflineUnavailable:
                ShowMessage(MessageRenderer.RenderEighth(Options), true);
                break;
            default:
                ShowMessage(MessageRenderer.RenderFourth(Options), true);
                break;
        }
    }

    #endregion //Primary content

    #region Secondary content

    private void ShowSecondaryMessage(string text, bool visible)
    {
        if (HostMap.IsUsable())
        {
            HostMap.BeginInvoke(_secondaryContentSetter, new object[] { text, visible });
        }
    }

    private void SetSecondaryContent(string text, bool visible)
    {
        HostMap.Browser.DocumentText = text;
        HostMap.Overlay.Visible = visible;
    }

    private void OnPinReleased(object sender, PinEventArgs e)
    {
        ShowSecondaryMessage(MessageRenderer.RenderSecond(Options), true);
    }

    private void OnPinDragged(object sender, PinDraggedEventArgs e)
    {
        if (e.State != Base.Surface.Anchor)
        {
            ShowSecondaryMessage(MessageRenderer.RenderFourth(Options), true);
            return;
        }

        switch (e.State)
        {
            case CacheStatus.Loading:
                ShowSecondaryMessage(MessageRenderer.RenderFifth(Options), true);
                break;
            case CacheStatus.OnlineTimedOut:
                ShowSecondaryMessage(MessageRenderer.RenderTenth(Options), true);
                break;
            case CacheStatus.CachedExpired:
                ShowSecondaryMessage(MessageRenderer.RenderEleventh(Options), true);
                break;
            case CacheStatus.OnlineFailed:
            case CacheStatus.CachedFailed:
                ShowSecondaryMessage(MessageRenderer.RenderSixth(Options), true);
                break;
            case CacheStatus.OnlineDenied:
            case CacheStatus.CachedDenied:
                ShowSecondaryMessage(MessageRenderer.RenderNinth(Options), true);
                break;
            case CacheStatus.OfflineUnavailable:
                ShowSecondaryMessage(MessageRenderer.RenderEighth(Options), true);
                break;
            default:
                ShowSecondaryMessage(MessageRenderer.RenderFourth(Options), true);
                break;
        }
    }

    #endregion //Secondary content

    internal void HideAndNotify()
    {
        HostMap.Overlay.Visible = false;
        Base.Surface.NotifyOverlayHidden();
    }

    #endregion //Methods
}
