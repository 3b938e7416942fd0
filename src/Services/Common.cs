/*
 * Shared sort choices and image file names for the list pages.
 */
namespace EvvoDex.Services
{
    public static class Common
    {
        public enum SortBy
        {
            sortNone,
            sortPriceLowHigh,
            sortPriceHighLow,
            sortKmLowHigh,
            sortKmHighLow,
            sortYearLowHigh,
            sortYearHighLow
        }

        public const string starOn = "star_on.png";
        public const string starOff = "star_off.png";

        /// <summary>
        /// Unlike the star names, these are static fields rather than constants, so code can change
        /// them at run time.
        /// </summary>
        public static string filterImageSource = "filter.png";
        public static string listImageSource = "list.png";
        public static string sortImageSource = "sort2.png";
    }
}
