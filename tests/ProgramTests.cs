/*
 * End-to-end tests that run the built program as a separate process and check its console text.
 * The class fixture launches the server once for the class, puts its address in an environment
 * variable, and waits until the server reports it is listening. Every test then starts a fresh
 * program whose environment includes that variable, types a script at its prompt, closes input and
 * reads everything printed. Scripts answer each list with a number, and the trailing 1 ends the
 * search prompt or exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace dorleto.tests
{
    /// <summary>
    /// Starts the MetaWeather stand-in on a free loopback port for the tests, and stops it after.
    /// </summary>
    public class stand_in : IDisposable
    {
        Process server;

        public stand_in()
        {
            // Port 0 lets the operating system pick an unused port; the probe is stopped so the
            // server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // the program started by each test reads the address from here
            Environment.SetEnvironmentVariable("METAWEATHER_URL", url);
            server = start("MetaWeather.dll", url + "/");
            // its first line says it is listening
            server.StandardOutput.ReadLine();
        }

        public static Process start(string dll, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // a locale whose decimal separator is a comma, so that a temperature read in it is caught
            info.Environment["LC_ALL"] = "de_DE.UTF-8";
            // The server and program assemblies are expected beside the test assembly, so relative
            // paths do not depend on the working directory.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            return Process.Start(info);
        }

        public void Dispose()
        {
            // Kill is required because the server never exits on its own; Dispose then frees the
            // process handle.
            server.Kill();
            server.Dispose();
        }
    }

    /// <summary>
    /// Each test types its lines at the program's prompt, as a user would, and reads what it prints.
    /// </summary>
    public class program_tests : IClassFixture<stand_in>
    {
        // Ends every script with exit, 1 and Enter, the way out of the program.
        string type_lines(params string[] lines)
        {
            using var program = stand_in.start("Program.dll");
            foreach (var line in lines.Concat(new[] { "exit", "1", "" }))
                program.StandardInput.WriteLine(line);
            // Closing input means a script that runs short ends the program's reads instead of
            // leaving it waiting.
            program.StandardInput.Close();
            // Reading starts before the wait so a full output pipe cannot stall the program and
            // turn into a timeout.
            var output = program.StandardOutput.ReadToEndAsync();
            if (!program.WaitForExit(30000))
            {
                program.Kill();
                // The text printed so far is shown, which tells where the script got stuck.
                Assert.Fail("the program did not end: " + output.Result);
            }
            Assert.Equal(0, program.ExitCode);
            return output.Result;
        }

        static int count(string text, string part)
        {
            // Counts non-overlapping occurrences: "a-b-c" split on "-" gives three pieces, so 2.
            return text.Split(part).Length - 1;
        }

        [Fact]
        public void search_city_prints_the_chosen_forecast()
        {
            // The answer 2 picks San Diego from the list checked below, and 1 then ends the
            // search.
            var output = type_lines("weather search city SAN", "2", "1");

            Assert.Contains("1. San Francisco -- 2487956\n2. San Diego -- 2487889\n", output);
            Assert.Contains("Date : \t\t2026-12-14\t2026-12-15\t2026-12-16\t\n"
                + "weather : \tClear\tClear\tLight Cloud\t\n"
                + "min temp : \t11\t\t12\t\t11\t\t\n"
                + "max temp : \t20\t\t21\t\t19\t\t\n"
                + "temp : \t\t20\t\t21\t\t17\t\t\n", output);
        }

        [Fact]
        public void search_coordinate_lists_the_nearest_first_and_asks_until_1()
        {
            // The script chooses 1, answers 0 to search again, chooses 4, then answers 1 to stop.
            var output = type_lines("weather search coordinate 32.7,-117.2", "1", "0", "4", "1");

            Assert.Contains("1. San Diego\n2. San Francisco\n3. London\n4. Jakarta\n", output);
            Assert.Contains("weather : \tClear\tClear\tLight Cloud\t\n", output);
            // 0 searched again, and the second choice printed Jakarta
            Assert.Equal(2, count(output, "data found"));
            Assert.Contains("weather : \tThunderstorm\tShowers\tHeavy Rain\t\n", output);
        }

        [Fact]
        public void save_keeps_the_forecast_for_show_all()
        {
            var output = type_lines("weather save lon", "1", "weather show all");

            // A single "Date : " shows that only the saved forecast was printed.
            Assert.Equal(1, count(output, "Date : "));
            Assert.Contains("weather for city London\nDate : \t\t2026-12-14\t2026-12-15\t2026-12-16\t\n"
                + "weather : \tHeavy Rain\tHeavy Cloud\tSleet\t\n"
                + "min temp : \t4\t\t2\t\t-1\t\t\n", output);
        }

        [Fact]
        public void remove_drops_the_chosen_forecast_only()
        {
            // a remove with nothing kept goes back to the prompt
            var output = type_lines("weather remove", "weather save san", "1", "weather save san", "2", "weather remove", "2", "weather show all");

            // One prompt only, so the first remove, made while nothing was saved, asked nothing.
            Assert.Equal(1, count(output, "which one that you want to remove"));
            Assert.Contains("1. San Francisco\n2. San Diego\nwhich one that you want to remove", output);
            // Only text after the prompt is checked, since San Diego appears in the earlier list.
            var shown = output.Substring(output.IndexOf("you want to remove"));
            Assert.Contains("weather for city San Francisco\n", shown);
            Assert.DoesNotContain("San Diego", shown);
        }

        [Fact]
        public void exit_ends_only_after_1()
        {
            // Answering 0 returns to the prompt, so it is printed once more before the appended
            // exit and 1.
            var output = type_lines("exit", "0");

            Assert.Equal(2, count(output, "test-fenvorix > "));
        }

        [Fact]
        public void a_choice_out_of_range_or_not_a_number_is_asked_again()
        {
            // Three rejected answers and then a valid 1 make four prompts.
            var output = type_lines("weather search city san", "abc", "0", "3", "1", "1");

            Assert.Equal(4, count(output, "which one that you want to see"));
            Assert.Equal(2, count(output, "not found !! "));
            Assert.Contains("weather : \tLight Cloud\tShowers\tClear\t\n", output);
        }

        [Fact]
        public void a_search_with_no_result_prints_data_not_found()
        {
            var output = type_lines("weather search city zzz", "1",
                "weather search coordinate north,east", "1",
                "weather save zzz");

            // One failed city search, one unparseable coordinate and one failed save.
            Assert.Equal(3, count(output, "data not found "));
            Assert.DoesNotContain("data found:", output);
        }
    }
}
