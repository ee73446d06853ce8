using System.Globalization;

namespace Torritix.Services.PHome.SharedLibrary
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// The culture that dates are formatted in: the specific culture of a neutral one, else the culture itself
        /// </summary>
        public static CultureInfo GetCultureForDateFormatting(this CultureInfo culture)
        {
            return culture.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(culture.Name) : culture;
        }
    }
}
