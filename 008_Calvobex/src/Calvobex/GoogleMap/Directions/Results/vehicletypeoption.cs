namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// Specifies the type of vehicle used.
    /// </summary>
    public enum VehicleTypeOption
    {
        /// <summary>
        /// Vehicle type: Rail
        /// </summary>
        Rail,

        /// <summary>
        /// Vehicle type: Metro Rail
        /// </summary>
        MetroRail,

        /// <summary>
        /// Vehicle type: Subway
        /// </summary>
        Subway,

        /// <summary>
        /// Vehicle type: Tram
        /// </summary>
        Tram,

        /// <summary>
        /// Vehicle type: Monorail
        /// </summary>
        Monorail,

        /// <summary>
        /// Vehicle type: Heavy Rail
        /// </summary>
        HeavyRail,

        /// <summary>
        /// Vehicle type: Commuter Train
        /// </summary>
        CommuterTrain,

        /// <summary>
        /// Vehicle type: High Speed Train
        /// </summary>
        HighSpeedTrain,

        /// <summary>
        /// Vehicle type: Bus
        /// </summary>
        Bus,

        /// <summary>
        /// Vehicle type: Intercity Bus
        /// </summary>
        IntercityBus,

        /// <summary>
        /// Vehicle type: Trolleybus
        /// </summary>
        Trolleybus,

        /// <summary>
        /// Vehicle type: Share Taxi
        /// </summary>
        ShareTaxi,

        /// <summary>
        /// Vehicle type: Ferry
        /// </summary>
        Ferry,

        /// <summary>
        /// Vehicle type: Cable Car
        /// </summary>
        CableCar,

        /// <summary>
        /// Vehicle type: Gondola Lift
        /// </summary>
        GondolaLift,

        /// <summary>
        /// Vehicle type: Funicular
        /// </summary>
        Funicular,

        /// <summary>
        /// Vehicle type: Other
        /// </summary>
        Other
    }
}
