using System.Collections.Generic;

namespace dorleto
{
    /// <summary>
    /// One entry of a search result: the place's title and its woeid, the id that the forecast
    /// request takes.
    /// </summary>
    class Location
    {
        public string title { get; set; }
        public int woeid { get; set; }
    }

    /// <summary>
    /// One place's forecast, as the location request answers it.
    /// </summary>
    class RootObject
    {
        public string title { get; set; }
        public List<ConsolidatedWeather> consolidated_weather { get; set; }
    }

    /// <summary>
    /// One day of a forecast. The temperatures are kept as text, since the printers hand them to
    /// Double.Parse.
    /// </summary>
    class ConsolidatedWeather
    {
        public string applicable_date { get; set; }
        public string weather_state_name { get; set; }
        public string min_temp { get; set; }
        public string max_temp { get; set; }
        public string the_temp { get; set; }
    }
}
