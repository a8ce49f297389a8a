// A stand-in for the MetaWeather HTTP API, which no longer exists. It serves the three requests
// the program makes, each answer computed from the places in locations.json beside it:
//   /api/location/search/?query=WORD       places whose title holds WORD
//   /api/location/search/?lattlong=LAT,LONG places nearest first
//   /api/location/WOEID                    that place's forecast
// A search with no result answers an empty list, [].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace dorleto.stubs
{
    class MetaWeather
    {
        static JArray places;

        static void Main(string[] args)
        {
            places = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "locations.json")));
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5055/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("MetaWeather stand-in listening on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                int status = 200;
                string body = answer(context.Request, ref status);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static string answer(HttpListenerRequest request, ref int status)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/api/location/search")
            {
                IEnumerable<JObject> found = places.Children<JObject>();
                string query = request.QueryString["query"];
                string lattlong = request.QueryString["lattlong"];
                if (query != null)
                    found = found.Where(place => ((string)place["title"]).Contains(query, StringComparison.OrdinalIgnoreCase));
                else if (lattlong != null && read_lattlong(lattlong, out double latt, out double longt))
                    found = found.OrderByDescending(place => closeness(place, latt, longt));
                else
                    found = Enumerable.Empty<JObject>();

                // Each result carries only title and woeid, whereas MetaWeather's search also gave
                // location_type and latt_long, plus distance on a lattlong search.
                return new JArray(found.Select(place => new JObject { ["title"] = place["title"], ["woeid"] = place["woeid"] })).ToString();
            }

            var wanted = path.StartsWith("/api/location/")
                ? places.Children<JObject>().FirstOrDefault(place => (string)place["woeid"] == path.Substring("/api/location/".Length))
                : null;
            if (wanted == null)
            {
                status = 404;
                return "";
            }
            // The forecast holds only title, woeid and consolidated_weather, whereas MetaWeather's
            // location answer also carried fields such as time, parent and sources.
            return new JObject { ["title"] = wanted["title"], ["woeid"] = wanted["woeid"], ["consolidated_weather"] = wanted["consolidated_weather"] }.ToString();
        }

        static bool read_lattlong(string text, out double latt, out double longt)
        {
            var parts = text.Split(',');
            longt = 0;
            return double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latt)
                && parts.Length == 2
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longt);
        }

        // The cosine of the angle between the place and the point, seen from the earth's centre:
        // the larger it is, the nearer the place.
        static double closeness(JObject place, double latt, double longt)
        {
            read_lattlong((string)place["latt_long"], out double place_latt, out double place_longt);
            double to_radians = Math.PI / 180;
            return Math.Sin(latt * to_radians) * Math.Sin(place_latt * to_radians)
                + Math.Cos(latt * to_radians) * Math.Cos(place_latt * to_radians) * Math.Cos((longt - place_longt) * to_radians);
        }
    }
}
