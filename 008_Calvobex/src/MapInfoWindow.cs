/*
 * Watches a WorkerTask for state changes and, on each one, renders a cache-entry message and
 * passes it to the UI thread for the map's browser and banner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Calvobex.GoogleMap.Maps.Wpf;

internal class MapInfoWindow
{
	private readonly StringBoolEventHandler _setHtmlWrapper;
	private readonly Map _map;
	private readonly CacheEntry _cacheEntry;
	private readonly WorkerTask _worker;

	internal MapInfoWindow(Map a, CacheEntry b)
	{
		_setHtmlWrapper = new StringBoolEventHandler(SetHtml);

		_map = a;

		_worker = new WorkerTask();
		// Subscribed before Attempt, so a StateChanged raised during that call still reaches the
		// handler.
		_worker.StateChanged += OnNetworkChanged;
		_cacheEntry = b;
		_worker.Attempt();
	}

	internal void OnNetworkChanged()
	{
		_worker.Stop();
	}

	private void ShowNotification(string a, bool b)
	{
		// BeginInvoke queues SetHtml without waiting, since the browser and panel belong to the UI
		// thread.
		System.Windows.Threading.Dispatcher asu = Application.Current.Dispatcher;
		StringBoolEventHandler c = _setHtmlWrapper;
		object[] aoj = new object[2];
		aoj[0] = a;
		aoj[1] = b;
		asu.BeginInvoke(c, aoj);
	}

	private void SetHtml(string a, bool b)
	{
		WebBrowser asu = _map.Browser;
		string aok = a;
		asu.NavigateToString(aok);
		_map.OverlayPanel.Visibility = b ? Visibility.Visible : Visibility.Hidden;
		_map.OverlayPanel.Height = b ? 150 : 0;
	}

	private void OnNetworkChanged(object a, EventArgs b)
	{
		ShowNotification(MessageRenderer.RenderTwelfth(_cacheEntry), true);
	}
}
