namespace Calvobex.GoogleMap.Languages
{
    /// <summary>
    /// Value used to specify the display language of a Map.
    /// (Entries are extracted from language codes, see http://code.google.com/apis/maps/faq.html#languagesupport).
    /// </summary>
    public enum ELanguage
    {
        /// <summary>
        /// Language: Arabic
        /// </summary>
        Arabic,

        /// <summary>
        /// Language: ChineseSimplified
        /// </summary>
        ChineseSimplified,

        /// <summary>
        /// Language: ChineseTraditional
        /// </summary>
        ChineseTraditional,

        /// <summary>
        /// Language: Danish
        /// </summary>
        Danish,

        /// <summary>
        /// Language: EnglishUK
        /// </summary>
        EnglishUK,

        /// <summary>
        /// Language: EnglishUS
        /// </summary>
        EnglishUS,

        /// <summary>
        /// Language: Finnish
        /// </summary>
        Finnish,

        /// <summary>
        /// Language: French
        /// </summary>
        French,

        /// <summary>
        /// Language: German
        /// </summary>
        German,

        /// <summary>
        /// Language: Greek
        /// </summary>
        Greek,

        /// <summary>
        /// Language: Hebrew
        /// </summary>
        Hebrew,

        /// <summary>
        /// Language: Hungarian
        /// </summary>
        Hungarian,

        /// <summary>
        /// Language: Icelandic
        /// </summary>
        Icelandic,

        /// <summary>
        /// Language: Italian
        /// </summary>
        Italian,

        /// <summary>
        /// Language: Japanese
        /// </summary>
        Japanese,

        /// <summary>
        /// Language: Korean
        /// </summary>
        Korean,

        /// <summary>
        /// Language: Malay
        /// </summary>
        Malay,

        /// <summary>
        /// Language: Norwegian
        /// </summary>
        Norwegian,

        /// <summary>
        /// Language: Portuguese
        /// </summary>
        Portuguese,

        /// <summary>
        /// Language: Russian
        /// </summary>
        Russian,

        /// <summary>
        /// Language: Spanish
        /// </summary>
        Spanish,

        /// <summary>
        /// Language: Swedish
        /// </summary>
        Swedish,

        /// <summary>
        /// Language: Turkish
        /// </summary>
        Turkish,

        /// <summary>
        /// Language: Vietnamese
        /// </summary>
        Vietnamese,

        /// <summary>
        /// Language: Welsh
        /// </summary>
        Welsh,

        /// <summary>
        /// Language: EnglishUS (the name the application uses)
        /// </summary>
        EL_English = EnglishUS,

        /// <summary>
        /// Language: German (the name the application uses)
        /// </summary>
        EL_German = German,

        /// <summary>
        /// Language: French (the name the application uses)
        /// </summary>
        EL_French = French,

        /// <summary>
        /// Language: Italian (the name the application uses)
        /// </summary>
        EL_Italian = Italian
    }
}
