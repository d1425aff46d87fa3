/*
 * Turns each kind of geocoding request into a call on the bridge held in Holder. Each overload
 * validates the request, serializes it with the matching serializer and passes that as the single
 * argument to InvokeMember, under a member name supplied at runtime by StringDecryptor.
 */
using Calvobex.GoogleMap.Geocoding.Requests;


internal class GeocodingRequestSender
{
    private BridgeBase holder;

    internal BridgeBase Holder
    {
      get
      {
        return this.holder;
      }
      private set
      {
        this.holder = value;
      }
    }

    internal GeocodingRequestSender(BridgeBase holder)
    {
      // Holder is assigned only here because its setter is private, so the sender always uses the
      // bridge it was built with.
      this.Holder = holder;
    }

    internal void BeginGeocoding(GeocoderAddressRequest request)
    {
      request.Validate();
      this.Holder.InvokeMember(StringDecryptor.DecryptString("", 59945), new object[1]
      {
        (object) AddressRequestSerializer.Serialize(0, request)
      });
    }

    internal void BeginGeocoding(GeocoderLocationRequest request)
    {
      request.Validate();
      this.Holder.InvokeMember(StringDecryptor.DecryptString("", 59994), new object[1]
      {
        (object) LocationRequestSerializer.Serialize(0, request)
      });
    }

    internal void BeginGeocoding(GeocoderPlaceIdRequest request)
    {
      request.Validate();
      this.Holder.InvokeMember(StringDecryptor.DecryptString("", 57357), new object[1]
      {
        (object) PlaceIdRequestSerializer.Serialize(0, request)
      });
    }
}
