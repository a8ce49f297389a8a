/*
 * Runs an interactive console loop that queries a weather web service and prints the JSON replies
 * as small tables. Main reads a command line, picks a branch by substring, and calls a search
 * helper to get raw location JSON. The user then picks a location by number, and
 * showConsolidatedWeather fetches its forecast, which is either printed or stored in the_db. Every
 * network call goes through the_request, and every URL starts with metaweather_url. The input,
 * option and exit fields, and the_db, are static state that the branches of Main overwrite or
 * share in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;



namespace dorleto
{
    class Program
    {
        /// <summary>
        /// Holds the latest command line; after each branch runs, the inner loop of Main checks it
        /// for "exit".
        /// </summary>
        public static string input = "";
        /// <summary>
        /// Shared by every yes/no prompt in Main and overwritten by each TryParse, so it only holds
        /// the most recent answer.
        /// </summary>
        public static int exit = 0;
        /// <summary>
        /// The 1-based number the user picked from the last numbered list; every branch resets it
        /// before its prompt.
        /// </summary>
        public static int option = 0;
        public static int validate_val = 0;
        // The weather service's address; METAWEATHER_URL points it elsewhere, with no trailing slash.
        public static string metaweather_url = Environment.GetEnvironmentVariable("METAWEATHER_URL") ?? "https://www.metaweather.com";
        /// <summary>
        /// Saved forecasts in the order they were saved, kept only in memory for the life of the
        /// process. The remove command lists them from 1 and deletes by that number.
        /// </summary>
        public static List<RootObject> the_db = new List<RootObject>();

        /// <summary>
        /// An inner loop handles commands until a line containing "exit" is read. The outer loop
        /// then reads one more line and ends only if it parses as 1; any other reply goes back to
        /// the command prompt.
        /// </summary>
        static void Main(string[] args)
        {
            do
            {
                do
                {
                    Console.Write("test-fenvorix > ");
                    input = Console.ReadLine();

                    // The branches are tested in order by lower-cased substring, so a line matches
                    // the first branch whose phrase it contains anywhere.
                    if (input.ToLower().Contains("weather search city"))
                    {
                        do
                        {
                            // Each pass of this loop runs the search again with the same command
                            // line, because input is not read again inside the loop.
                            string response_string = searchCity(input);
                            if (response_string.Length != 0)
                            {
                                Console.WriteLine("data found: ");

                                int i = 0;
                                // The reply is known not to be "[]" here, so the list has at least
                                // one entry to choose from.
                                var the_locations = JsonConvert.DeserializeObject<List<Location>>(response_string);

                                // The counter i drives the output, not dataitem, and numbering
                                // starts at 1, so choice n maps to index n - 1.
                                foreach (dynamic dataitem in the_locations)
                                {
                                    Console.Write(i + 1 + ". " + the_locations[i].title);
                                    Console.Write(" -- " + the_locations[i].woeid);
                                    Console.WriteLine("");
                                    i++;
                                }

                                option = 0;
                                // The inner loop asks again until the reply is an integer, and the
                                // outer loop until it is in range. With 2 locations, typing 5
                                // prints "not found !!" and asks again, and typing 2 selects index
                                // 1.
                                do
                                {
                                    do
                                    {
                                        Console.Write("which one that you want to see (in number, ex: 1) ? ");
                                    } while (!int.TryParse(Console.ReadLine(), out option));
                                    if (option < 1 || option > the_locations.Count) Console.Write("not found !! ");
                                } while (option < 1 || option > the_locations.Count);

                                // The chosen location's woeid becomes a path segment of the
                                // forecast URL.
                                var response_string_1 = showConsolidatedWeather(the_locations[option - 1].woeid.ToString());
                                var the_details = JsonConvert.DeserializeObject<RootObject>(response_string_1);

                                printDetails(the_details);
                            }
                            else if (response_string.Length == 0)
                                Console.WriteLine("data not found ");

                            // The search repeats only while the reply is not a whole number; any
                            // integer, including 0, leaves this loop and returns to the command
                            // prompt.
                            Console.Write("do u want to exit (1=yes / 0=no)? ");
                        } while (!int.TryParse(Console.ReadLine(), out exit));
                    }
                    else if (input.ToLower().Contains("weather search coordinate"))
                    {
                        do
                        {
                            // The last word of the command line is the coordinate, so the latitude
                            // and longitude must be written without spaces between them.
                            string response_string = searchCityByCoordinate(input);
                            if (response_string.Length != 0)
                            {
                                Console.WriteLine("data found: ");

                                int i = 0;
                                var the_locations = JsonConvert.DeserializeObject<List<Location>>(response_string);

                                foreach (dynamic dataitem in the_locations)
                                {
                                    Console.WriteLine(i + 1 + ". " + the_locations[i].title);
                                    i++;
                                }

                                option = 0;
                                do
                                {
                                    do
                                    {
                                        Console.Write("which one that you want to see (in number, ex: 1) ? ");
                                    } while (!int.TryParse(Console.ReadLine(), out option));

                                    if (option < 1 || option > the_locations.Count) Console.Write("not found !! ");
                                } while (option < 1 || option > the_locations.Count);


                                var response_string_1 = showConsolidatedWeather(the_locations[option - 1].woeid.ToString());
                                var the_details = JsonConvert.DeserializeObject<RootObject>(response_string_1);

                                printDetails(the_details);
                            }
                            else if (response_string.Length == 0)
                                Console.WriteLine("data not found ");

                            Console.Write("do u want to exit ? ");
                            // Unlike the city branch, only a reply that parses as 1 leaves this
                            // loop; any other reply runs the same search again.
                            if (int.TryParse(Console.ReadLine(), out exit) && exit == 1)
                                break;
                        } while (true);
                    }
                    else if (input.ToLower().Contains("weather save"))
                    {
                        // Uses the same city search as the search command; this branch differs
                        // only in storing the result instead of printing it.
                        var response_string = searchCityThenSave(input);
                        if (response_string.Length != 0)
                        {
                            Console.WriteLine("data found: ");

                            int i = 0;
                            var the_locations = JsonConvert.DeserializeObject<List<Location>>(response_string);

                            foreach (dynamic dataitem in the_locations)
                            {
                                Console.WriteLine(i + 1 + ". " + the_locations[i].title);
                                i++;
                            }

                            option = 0;
                            do
                            {
                                do
                                {
                                    Console.Write("which one that you want to save (in number, ex: 1) ? ");
                                } while (!int.TryParse(Console.ReadLine(), out option));

                                if (option < 1 || option > the_locations.Count) Console.Write("not found !! ");
                            } while (option < 1 || option > the_locations.Count);

                            var response_string_1 = showConsolidatedWeather(the_locations[option - 1].woeid.ToString());
                            var the_details = JsonConvert.DeserializeObject<RootObject>(response_string_1);

                            // The forecast is appended as deserialized, so saving the same city
                            // twice keeps two entries.
                            the_db.Add(the_details);
                        }
                        else if (response_string.Length == 0)
                            Console.WriteLine("data not found ");
                    }
                    else if (input.ToLower().Contains("ther show all"))
                    {
                        // With nothing saved, the loop inside has no items and nothing is printed.
                        printSavedData(the_db);
                    }
                    else if (input.ToLower().Contains("ther remove") && the_db.Count != 0)
                    {
                        // This is reached only when the_db has items; with none saved, the remove
                        // command matches no branch and the prompt simply returns.
                        int i = 0;
                        foreach (dynamic dataitem in the_db)
                        {
                            Console.WriteLine(i + 1 + ". " + dataitem.title);
                            i++;
                        }

                        option = 0;
                        do
                        {
                            do
                            {
                                Console.Write("which one that you want to remove (in number, ex: 1) ? ");
                            } while (!int.TryParse(Console.ReadLine(), out option));

                            if (option < 1 || option > the_db.Count) Console.Write("not found !! ");
                        } while (option < 1 || option > the_db.Count);

                        // Because option is checked to be between 1 and the_db.Count, the index is
                        // always in range; with 3 saved items, typing 3 removes index 2.
                        the_db.RemoveAt(option - 1);
                    }
                } while (!input.ToLower().Contains("exit"));
            }
            while (!int.TryParse(Console.ReadLine(), out exit) || exit != 1);

            // Waits for one more line before Main returns.
            Console.ReadLine();
        }

        /// <summary>
        /// Returns the raw JSON text of the search, or an empty string for an empty list. The caller
        /// treats an empty string as no result.
        /// </summary>
        static string searchCityByCoordinate(string input_param)
        {
            // Splitting on spaces and tabs with empty entries removed makes the keyword the last
            // word, so "weather search coordinate 51.5,-0.1" gives "51.5,-0.1".
            string[] words = input_param.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string keyword = words[words.Length - 1];
            if (keyword == "") return "empty keyword";

            string searchURL = metaweather_url + "/api/location/search/?lattlong=" + keyword;

            string response_string = the_request(searchURL);

            // A reply of only "[]" means no match and is turned into the empty string that Main
            // reads as not found.
            return response_string.Trim() == "[]" ? "" : response_string;
        }

        static string showConsolidatedWeather(string woeid_param)
        {
            if (woeid_param == "") return "empty keyword";

            // The woeid becomes a path segment, giving a URL ending in /api/location/ followed by
            // that number.
            string searchURL = metaweather_url + "/api/location/" + woeid_param;

            string response_string = the_request(searchURL);

            return response_string;
        }

        /// <summary>
        /// Prints one row per field, and each row walks consolidated_weather in the same order, so
        /// the nth column of every row belongs to the same day.
        /// </summary>
        static void printDetails(RootObject the_details_data_param)
        {
            // weather date
            Console.Write("Date : \t\t");
            foreach (dynamic weatherdata in the_details_data_param.consolidated_weather)
                Console.Write(weatherdata.applicable_date + "\t");
            Console.WriteLine();

            // weather status
            Console.Write("weather : \t");
            foreach (dynamic weatherdata in the_details_data_param.consolidated_weather)
                Console.Write(weatherdata.weather_state_name + "\t");
            Console.WriteLine("");

            // temperature min (Celcius)
            Console.Write("min temp : \t");
            foreach (dynamic weatherdata in the_details_data_param.consolidated_weather)
                Console.Write(Math.Round(Double.Parse(weatherdata.min_temp, CultureInfo.InvariantCulture)) + "\t\t");
            Console.WriteLine("");

            // temperature max (Celcius)
            Console.Write("max temp : \t");
            foreach (dynamic weatherdata in the_details_data_param.consolidated_weather)
                Console.Write(Math.Round(Double.Parse(weatherdata.max_temp, CultureInfo.InvariantCulture)) + "\t\t");
            Console.WriteLine("");

            // current temp (Celcius)
            Console.Write("temp : \t\t");
            foreach (dynamic weatherdata in the_details_data_param.consolidated_weather)
                Console.Write(Math.Round(Double.Parse(weatherdata.the_temp, CultureInfo.InvariantCulture)) + "\t\t");
            Console.WriteLine("");
        }

        /// <summary>
        /// Prints each saved forecast under its title using the same row layout as printDetails, so
        /// a layout change has to be made in both methods to keep the output alike.
        /// </summary>
        static void printSavedData(List<RootObject> the_param)
        {
            // print every saved forecast
            foreach (dynamic item in the_param)
            {
                Console.WriteLine("weather for city " + item.title);

                // weather date
                Console.Write("Date : \t\t");
                foreach (dynamic weatherdata in item.consolidated_weather)
                    Console.Write(weatherdata.applicable_date + "\t");
                Console.WriteLine();

                // weather status
                Console.Write("weather : \t");
                foreach (dynamic weatherdata in item.consolidated_weather)
                    Console.Write(weatherdata.weather_state_name + "\t");
                Console.WriteLine("");

                // temperature min (Celcius)
                Console.Write("min temp : \t");
                foreach (dynamic weatherdata in item.consolidated_weather)
                    Console.Write(Math.Round(Double.Parse(weatherdata.min_temp, CultureInfo.InvariantCulture)) + "\t\t");
                Console.WriteLine("");

                // temperature max (Celcius)
                Console.Write("max temp : \t");
                foreach (dynamic weatherdata in item.consolidated_weather)
                    Console.Write(Math.Round(Double.Parse(weatherdata.max_temp, CultureInfo.InvariantCulture)) + "\t\t");
                Console.WriteLine("");

                // current temp (Celcius)
                Console.Write("temp : \t\t");
                foreach (dynamic weatherdata in item.consolidated_weather)
                    Console.Write(Math.Round(Double.Parse(weatherdata.the_temp, CultureInfo.InvariantCulture)) + "\t\t");
                Console.WriteLine("");
            }
        }

        static string searchCity(string input_param)
        {
            string[] words = input_param.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The keyword is the last word, so "weather search city london" searches for "london",
            // and a city name with a space only sends its final word.
            string keyword = words[words.Length - 1];
            if (keyword == "") return "empty keyword";

            string searchURL = metaweather_url + "/api/location/search/?query=" + keyword;

            string response_string = the_request(searchURL);

            return response_string.Trim() == "[]" ? "" : response_string;
        }

        /// <summary>
        /// Builds the same query URL as searchCity and treats "[]" the same way; Main uses the
        /// reply to pick a forecast to save.
        /// </summary>
        static string searchCityThenSave(string input_param)
        {
            string[] words = input_param.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string keyword = words[words.Length - 1];
            if (keyword == "") return "empty keyword";

            string searchURL = metaweather_url + "/api/location/search/?query=" + keyword;

            string response_string = the_request(searchURL);

            return response_string.Trim() == "[]" ? "" : response_string;
        }

        /// <summary>
        /// Performs a GET on the given URL and returns the whole response body as text, which the
        /// callers pass to JsonConvert.
        /// </summary>
        static string the_request(string URL)
        {
            string response_string = string.Empty;
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            // Lets the framework decompress gzip-encoded replies, so the reader below receives
            // plain text.
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;

            // GetResponse throws a WebException for error status codes, so the body read here
            // comes from a successful reply.
            using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new System.IO.StreamReader(stream))
            {
                // The using blocks dispose the reader, stream and response in reverse order once
                // the body has been read.
                response_string = reader.ReadToEnd();
            }

            return response_string;
        }
    }
}
