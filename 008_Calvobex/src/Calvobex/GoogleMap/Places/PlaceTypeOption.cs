namespace Calvobex.GoogleMap.Places
{
    /// <summary>
    /// PlaceTypeOption specifies the type of place result to return.
    /// </summary>
    public enum PlaceTypeOption
    {
        /// <summary>
        /// [type=accounting] Specifies a Place Search for accounting.
        /// </summary>
        Accounting,
        /// <summary>
        /// [type=airport] Specifies a Place Search for airports.
        /// </summary>
        Airport,
        /// <summary>
        /// [type=amusement_park] Specifies a Place Search for amusement parks.
        /// </summary>
        AmusementPark,
        /// <summary>
        /// [type=aquarium] Specifies a Place Search for aquariums.
        /// </summary>
        Aquarium,
        /// <summary>
        /// [type=art_gallery] Specifies a Place Search for art galleries.
        /// </summary>
        ArtGallery,
        /// <summary>
        /// [type=atm] Specifies a Place Search for ATMs.
        /// </summary>
        Atm,
        /// <summary>
        /// [type=bakery] Specifies a Place Search for bakeries.
        /// </summary>
        Bakery,
        /// <summary>
        /// [type=bank] Specifies a Place Search for banks.
        /// </summary>
        Bank,
        /// <summary>
        /// [type=bar] Specifies a Place Search for bars.
        /// </summary>
        Bar,
        /// <summary>
        /// [type=beauty_salon] Specifies a Place Search for beauty salons.
        /// </summary>
        BeautySalon,
        /// <summary>
        /// [type=bicycle_store] Specifies a Place Search for bicycle stores.
        /// </summary>
        BicycleStore,
        /// <summary>
        /// [type=book_store] Specifies a Place Search for book stores.
        /// </summary>
        BookStore,
        /// <summary>
        /// [type=bowling_alley] Specifies a Place Search for bowling alleys.
        /// </summary>
        BowlingAlley,
        /// <summary>
        /// [type=bus_station] Specifies a Place Search for bus stations.
        /// </summary>
        BusStation,

        /// <summary>
        /// [type=cafe] Specifies a Place Search for cafes.
        /// </summary>
        Cafe,

        /// <summary>
        /// [type=campground] Specifies a Place Search for campgrounds.
        /// </summary>
        Campground,
        /// <summary>
        /// [type=car_dealer] Specifies a Place Search for car dealers.
        /// </summary>
        CarDealer,
        /// <summary>
        /// [type=car_rental] Specifies a Place Search for car rentals.
        /// </summary>
        CarRental,
        /// <summary>
        /// [type=car_repair] Specifies a Place Search for car repairs.
        /// </summary>
        CarRepair,
        /// <summary>
        /// [type=car_wash] Specifies a Place Search for car washes.
        /// </summary>
        CarWash,
        /// <summary>
        /// [type=casino] Specifies a Place Search for casinos.
        /// </summary>
        Casino,
        /// <summary>
        /// [type=cemetery] Specifies a Place Search for cemeteries.
        /// </summary>
        Cemetery,
        /// <summary>
        /// [type=church] Specifies a Place Search for churches.
        /// </summary>
        Church,
        /// <summary>
        /// [type=city_hall] Specifies a Place Search for city halls.
        /// </summary>
        CityHall,
        /// <summary>
        /// [type=clothing_store] Specifies a Place Search for clothing stores.
        /// </summary>
        ClothingStore,
        /// <summary>
        /// [type=convenience_store] Specifies a Place Search for convenience stores.
        /// </summary>
        ConvenienceStore,
        /// <summary>
        /// [type=courthouse] Specifies a Place Search for courthouses.
        /// </summary>
        Courthouse,
        /// <summary>
        /// [type=dentist] Specifies a Place Search for dentists.
        /// </summary>
        Dentist,
        /// <summary>
        /// [type=department_store] Specifies a Place Search for department stores.
        /// </summary>
        DepartmentStore,
        /// <summary>
        /// [type=doctor] Specifies a Place Search for doctors.
        /// </summary>
        Doctor,
        /// <summary>
        /// [type=electrician] Specifies a Place Search for electricians.
        /// </summary>
        Electrician,
        /// <summary>
        /// [type=electronics_store] Specifies a Place Search for electronics stores.
        /// </summary>
        ElectronicsStore,
        /// <summary>
        /// [type=embassy] Specifies a Place Search for embassies.
        /// </summary>
        Embassy,
        /// <summary>
        /// [type=fire_station] Specifies a Place Search for fire stations.
        /// </summary>
        FireStation,
        /// <summary>
        /// [type=florist] Specifies a Place Search for florists.
        /// </summary>
        Florist,
        /// <summary>
        /// [type=funeral_home] Specifies a Place Search for funeral homes.
        /// </summary>
        FuneralHome,
        /// <summary>
        /// [type=furniture_store] Specifies a Place Search for furniture stores.
        /// </summary>
        FurnitureStore,
        /// <summary>
        /// [type=gas_station] Specifies a Place Search for gas stations.
        /// </summary>
        GasStation,

        /// <summary>
        /// [type=gym] Specifies a Place Search for gyms.
        /// </summary>
        Gym,
        /// <summary>
        /// [type=hair_care] Specifies a Place Search for hair care.
        /// </summary>
        HairCare,
        /// <summary>
        /// [type=hardware_store] Specifies a Place Search for hardware stores.
        /// </summary>
        HardwareStore,
        /// <summary>
        /// [type=hindu_temple] Specifies a Place Search for hindu temples.
        /// </summary>
        HinduTemple,
        /// <summary>
        /// [type=home_goods_store] Specifies a Place Search for home goods stores.
        /// </summary>
        HomeGoodsStore,
        /// <summary>
        /// [type=hospital] Specifies a Place Search for hospitals.
        /// </summary>
        Hospital,
        /// <summary>
        /// [type=insurance_agency] Specifies a Place Search for insurance agencies.
        /// </summary>
        InsuranceAgency,
        /// <summary>
        /// [type=jewelry_store] Specifies a Place Search for jewelry stores.
        /// </summary>
        JewelryStore,
        /// <summary>
        /// [type=laundry] Specifies a Place Search for laundries.
        /// </summary>
        Laundry,
        /// <summary>
        /// [type=lawyer] Specifies a Place Search for lawyers.
        /// </summary>
        Lawyer,
        /// <summary>
        /// [type=library] Specifies a Place Search for libraries.
        /// </summary>
        Library,
        /// <summary>
        /// [type=liquor_store] Specifies a Place Search for liquor stores.
        /// </summary>
        LiquorStore,
        /// <summary>
        /// [type=local_government_office] Specifies a Place Search for local government offices.
        /// </summary>
        LocalGovernmentOffice,
        /// <summary>
        /// [type=locksmith] Specifies a Place Search for locksmiths.
        /// </summary>
        Locksmith,
        /// <summary>
        /// [type=lodging] Specifies a Place Search for lodging.
        /// </summary>
        Lodging,
        /// <summary>
        /// [type=meal_delivery] Specifies a Place Search for meal deliveries.
        /// </summary>
        MealDelivery,
        /// <summary>
        /// [type=meal_takeaway] Specifies a Place Search for meal takeaways.
        /// </summary>
        MealTakeaway,
        /// <summary>
        /// [type=mosque] Specifies a Place Search for mosques.
        /// </summary>
        Mosque,
        /// <summary>
        /// [type=movie_rental] Specifies a Place Search for movie rentals.
        /// </summary>
        MovieRental,
        /// <summary>
        /// [type=movie_theater] Specifies a Place Search for movie theaters.
        /// </summary>
        MovieTheater,
        /// <summary>
        /// [type=moving_company] Specifies a Place Search for moving companies.
        /// </summary>
        MovingCompany,
        /// <summary>
        /// [type=museum] Specifies a Place Search for museums.
        /// </summary>
        Museum,
        /// <summary>
        /// [type=night_club] Specifies a Place Search for night clubs.
        /// </summary>
        NightClub,
        /// <summary>
        /// [type=painter] Specifies a Place Search for painters.
        /// </summary>
        Painter,
        /// <summary>
        /// [type=park] Specifies a Place Search for parks.
        /// </summary>
        Park,
        /// <summary>
        /// [type=parking] Specifies a Place Search for parkings.
        /// </summary>
        Parking,
        /// <summary>
        /// [type=pet_store] Specifies a Place Search for pet stores.
        /// </summary>
        PetStore,
        /// <summary>
        /// [type=pharmacy] Specifies a Place Search for pharmacies.
        /// </summary>
        Pharmacy,
        /// <summary>
        /// [type=physiotherapist] Specifies a Place Search for physiotherapists.
        /// </summary>
        Physiotherapist,
        /// <summary>
        /// [type=plumber] Specifies a Place Search for plumbers.
        /// </summary>
        Plumber,
        /// <summary>
        /// [type=police] Specifies a Place Search for police stations.
        /// </summary>
        Police,
        /// <summary>
        /// [type=post_office] Specifies a Place Search for post officies.
        /// </summary>
        PostOffice,
        /// <summary>
        /// [type=real_estate_agency] Specifies a Place Search for real estate agencies.
        /// </summary>
        RealEstateAgency,
        /// <summary>
        /// [type=restaurant] Specifies a Place Search for restaurants.
        /// </summary>
        Restaurant,
        /// <summary>
        /// [type=roofing_contractor] Specifies a Place Search for roofing contractors.
        /// </summary>
        RoofingContractor,
        /// <summary>
        /// [type=rv_park] Specifies a Place Search for R.V. parks.
        /// </summary>
        RvPark,
        /// <summary>
        /// [type=school] Specifies a Place Search for schools.
        /// </summary>
        School,
        /// <summary>
        /// [type=shoe_store] Specifies a Place Search for shoe stores.
        /// </summary>
        ShoeStore,
        /// <summary>
        /// [type=shopping_mall] Specifies a Place Search for shopping malls.
        /// </summary>
        ShoppingMall,
        /// <summary>
        /// [type=spa] Specifies a Place Search for spas.
        /// </summary>
        Spa,
        /// <summary>
        /// [type=stadium] Specifies a Place Search for stadiums.
        /// </summary>
        Stadium,
        /// <summary>
        /// [type=storage] Specifies a Place Search for storages.
        /// </summary>
        Storage,
        /// <summary>
        /// [type=store] Specifies a Place Search for common stores.
        /// </summary>
        Store,
        /// <summary>
        /// [type=subway_station] Specifies a Place Search for subway stations.
        /// </summary>
        SubwayStation,
        /// <summary>
        /// [type=super_market] Specifies a Place Search for super markets.
        /// </summary>
        Supermarket,
        /// <summary>
        /// [type=synagogue] Specifies a Place Search for syangogues.
        /// </summary>
        Synagogue,
        /// <summary>
        /// [type=taxi_stand] Specifies a Place Search for taxi stands.
        /// </summary>
        TaxiStand,
        /// <summary>
        /// [type=train_station] Specifies a Place Search for train stations.
        /// </summary>
        TrainStation,
        /// <summary>
        /// [type=transit_station] Specifies a Place Search for transit stations.
        /// </summary>
        TransitStation,
        /// <summary>
        /// [type=travel_agency] Specifies a Place Search for travel agencies.
        /// </summary>
        TravelAgency,
        /// <summary>
        /// [type=veterinary_care] Specifies a Place Search for veterinary.
        /// </summary>
        VeterinaryCare,
        /// <summary>
        /// [type=zoo] Specifies a Place Search for zoos.
        /// </summary>
        Zoo
    }
}
