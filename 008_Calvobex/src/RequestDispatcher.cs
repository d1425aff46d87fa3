/*
 * Turns place search and details requests into calls on a bridge object. Each Send overload
 * validates its request, gets a function name from StringDecryptor, fills an object array whose
 * size and slot positions come from ResourceTable, and passes both to BridgeBase.InvokeMember. Six
 * overloads fill one slot with the matching builder's query and another with a LevelOption, while
 * the PlaceDetailsRequest overload passes only the place id.
 */
using Calvobex.GoogleMap.Places.Search;
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using Calvobex.GoogleMap.Places.Search.TextSearch;

internal class RequestDispatcher
{
    /// <summary>
    /// Only the constructor sets this, so every Send call on one dispatcher goes through the same
    /// bridge.
    /// </summary>
    internal BridgeBase Bridge { get; private set; }

    internal RequestDispatcher(BridgeBase bridge)
    {
        Bridge = bridge;
    }

    internal void Send(NearbySearchBoundsRequest request)
    {
        // Validation runs before the query is built, so the builder only receives a request that
        // has already passed Validate.
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 62366);
        // The array length and both slot indices are read from ResourceTable entries, so the
        // layout InvokeMember receives depends on those entries rather than on literals here.
        var arguments = new object[ResourceTable.GetInt(3)];
        // Every query builder in this class receives ResourceTable.GetInt(0) as its first
        // argument, along with the request.
        arguments[ResourceTable.GetInt(0)] = NearbySearchBoundsQueryBuilder.BuildNearbyBoundsQuery(ResourceTable.GetInt(0), request);
        // Each of the six query overloads casts a different ResourceTable entry to LevelOption for
        // this slot.
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(0);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(NearbySearchLocationRadiusRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 59861);
        var arguments = new object[ResourceTable.GetInt(3)];
        arguments[ResourceTable.GetInt(0)] = NearbySearchLocationRadiusQueryBuilder.BuildNearbyLocationRadiusQuery(ResourceTable.GetInt(0), request);
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(1);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(TextSearchBoundsRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 59722);
        var arguments = new object[ResourceTable.GetInt(3)];
        arguments[ResourceTable.GetInt(0)] = TextSearchBoundsQueryBuilder.BuildBoundsQuery(ResourceTable.GetInt(0), request);
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(3);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(TextSearchLocationRadiusRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 63182);
        var arguments = new object[ResourceTable.GetInt(3)];
        arguments[ResourceTable.GetInt(0)] = TextSearchLocationRadiusQueryBuilder.BuildLocationRadiusQuery(ResourceTable.GetInt(0), request);
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(2);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(BoundsPlaceRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 60036);
        var arguments = new object[ResourceTable.GetInt(3)];
        arguments[ResourceTable.GetInt(0)] = BoundsRequestQueryBuilder.BuildBoundsQuery(ResourceTable.GetInt(0), request);
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(6);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(LocationRadiusPlaceRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 57743);
        var arguments = new object[ResourceTable.GetInt(3)];
        arguments[ResourceTable.GetInt(0)] = LocationRadiusRequestQueryBuilder.BuildLocationRadiusQuery(ResourceTable.GetInt(0), request);
        arguments[ResourceTable.GetInt(1)] = (LevelOption)ResourceTable.GetInt(12);
        bridge.InvokeMember(function, arguments);
    }

    internal void Send(PlaceDetailsRequest request)
    {
        request.Validate();
        var bridge = Bridge;
        var function = StringDecryptor.DecryptString("", 62795);
        // Here the array size comes from GetInt(1) and only the GetInt(0) slot is filled, with the
        // place id, so no builder or LevelOption is involved.
        var arguments = new object[ResourceTable.GetInt(1)];
        arguments[ResourceTable.GetInt(0)] = request.PlaceId;
        bridge.InvokeMember(function, arguments);
    }
}
