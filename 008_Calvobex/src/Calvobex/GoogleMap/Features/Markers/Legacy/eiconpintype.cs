/*
 * Icon choices numbered by position, from Academy at zero to Wheelchair at 74. Inserting or
 * reordering a name shifts every value after it, so any stored or exchanged number would then
 * point to a different icon.
 */
namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    /// <summary>
    /// Specifies the Google icon type
    /// </summary>
    public enum EIconPinType
    {
        Academy,
        Activities,
        Airport,
        Amusement,
        Aquarium,
        ArtGallery,
        Atm,
        Baby,
        /// <summary>
        /// The five Bank entries take values 8 through 12, with BankDollar at 8 and BankYen at 12.
        /// </summary>
        BankDollar,
        BankEuro,
        BankIntl,
        BankPound,
        BankYen,
        Bar,
        Barber,
        Beach,
        Beer,
        Bicycle,
        Books,
        Bowling,
        Bus,
        Cafe,
        Camping,
        CarDealer,
        CarRental,
        CarRepair,
        Casino,
        Caution,
        CemeteryGrave,
        CemeteryTomb,
        Cinema,
        CivicBuilding,
        Computer,
        Corporate,
        Fire,
        Flag,
        Floral,
        Helicopter,
        Home,
        Info,
        LandSlide,
        Legal,
        Location,
        Locomotive,
        Medical,
        Mobile,
        Motorcycle,
        Music,
        Parking,
        Pet,
        Petrol,
        Phone,
        Picnic,
        Postal,
        Repair,
        Restaurant,
        Sail,
        School,
        Scissors,
        Ship,
        Shoppingbag,
        Shoppingcart,
        Ski,
        Snack,
        Snow,
        Sport,
        Star,
        Swim,
        Taxi,
        Train,
        Truck,
        /// <summary>
        /// Washroom (73) comes after its Female (71) and Male (72) variants, not before them.
        /// </summary>
        WashroomFemale,
        WashroomMale,
        Washroom,
        Wheelchair
    }
}
