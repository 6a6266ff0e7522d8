/*
 * Builds an HTTP request from the step settings: timeout, NTLM or basic credentials, header lines
 * and an optional body. It sends the request, reads the whole response body and checks each
 * configured assertion against the response. GetActual pulls out the value an assertion looks at,
 * which is the status code, a header, a JSON path or the raw body. Compare then applies the chosen
 * comparison to that value, and each outcome is logged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Sends one HTTP request and checks the response against the assertions; the body can be saved to
    /// FileName. Any failed assertion fails the step and every assertion is logged.
    /// </summary>
    [Designer(DisplayName = "Web API Test", Description = "Calls a Web API and tests the response.")]
    public class WebApiTestStepHandler : StepHandler<WebApiTestStepHandlerData>
    {
        public override StepExecuteResult Execute(WebApiTestStepHandlerData data)
        {
            // The timeout is a string such as "00:00:30"; DateTimeHelper.TryGetTimeSpan is given a
            // 30-second default to use with it.
            var http = new HttpWebRequestHelper
            {
                Timeout = DateTimeHelper.TryGetTimeSpan(data.HttpTimeout, TimeSpan.FromSeconds(30))
            };

            // A null setting is treated as NONE, and upper-casing lets "ntlm" or "Basic" match.
            // Any other value sends no credentials.
            switch ((data.HttpAuthentication ?? "NONE").ToUpperInvariant())
            {
                case "NTLM":
                    // With NTLM and no user name, the process's default network credentials are
                    // used.
                    http.Credentials = string.IsNullOrEmpty(data.HttpUsername) ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(data.HttpUsername, data.HttpPassword);
                    break;
                case "BASIC":
                    http.SetBasicAuthHeader(data.HttpUsername, data.HttpPassword);
                    break;
            }

            var request = http.CreateRequest(data.HttpMethod ?? "GET", data.HttpUrl);

            // Header lines use "Name: Value" form. Splitting on both CR and LF with
            // RemoveEmptyEntries handles both CRLF and LF line endings and ignores blank lines.
            foreach (var line in (data.HttpHeaders ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                // HttpWebRequest throws ArgumentException if User-Agent, Content-Type or Accept is
                // set through the Headers collection, so these three must go through their
                // properties.
                if (name.Equals("User-Agent", StringComparison.OrdinalIgnoreCase))
                    request.UserAgent = value;
                else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    request.ContentType = value;
                else if (name.Equals("Accept", StringComparison.OrdinalIgnoreCase))
                    request.Accept = value;
                else
                    request.Headers[name] = value;
            }

            // A body is only sent for methods other than GET. Content type falls back to
            // application/json when no Content-Type header line was given, and ContentLength must
            // be set before the request stream is written.
            if (!string.IsNullOrEmpty(data.HttpBody) && request.Method != "GET")
            {
                var body = Encoding.UTF8.GetBytes(data.HttpBody);
                if (string.IsNullOrEmpty(request.ContentType))
                    request.ContentType = "application/json";
                request.ContentLength = body.Length;
                using (var s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }

            // The timer starts after any body has been written and stops after the response body
            // has been read. It covers waiting for and downloading the response.
            var watch = Stopwatch.StartNew();
            HttpWebResponse response;
            try
            {
                // GetResponse throws WebException for non-2xx statuses. Failures that carry no
                // HttpWebResponse, such as timeouts or name resolution errors, are not caught and
                // propagate out of the step.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // a status code other than 2xx is a result the assertions test
                response = (HttpWebResponse)e.Response;
            }

            using (response)
            {
                string content;
                using (var reader = new StreamReader(response.GetResponseStream()))
                    content = reader.ReadToEnd();
                watch.Stop();

                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "WebApiTestStepHandler.Execute", $"{request.Method} {data.HttpUrl} {(int)response.StatusCode} ({watch.ElapsedMilliseconds} ms)", null);

                // File.WriteAllText replaces any existing file with the full response body.
                if (!string.IsNullOrEmpty(data.FileName))
                    File.WriteAllText(data.FileName, content);

                var failures = 0;
                // Null rows are skipped. A StatusCode row with both Value and Property empty is
                // also skipped, so such a blank row is ignored instead of failing against the real
                // status.
                foreach (var assertion in data.Assertions.Where(a => a != null && !(a.Type == WebApiTestStepHandlerAssertionType.StatusCode && string.IsNullOrEmpty(a.Value) && string.IsNullOrEmpty(a.Property))))
                {
                    var actual = GetActual(assertion, response, content);
                    // Every assertion is logged, passed ones as Information and failed ones as
                    // Error, with the actual value as trace text.
                    var passed = Compare(actual, assertion.Comparison, assertion.Value);
                    if (!passed)
                        failures++;

                    LogService.LogEvent(InstanceID, ProjectID, StepID, passed ? LogSeverity.Information : LogSeverity.Error, "WebApiTestStepHandler.Assert",
                        $"{assertion.Type} {assertion.Property} {assertion.Comparison} '{assertion.Value}': {(passed ? "Passed" : "Failed")}", actual);
                }

                // One failed assertion is enough to fail the step. The error result carries the
                // failure count and the response body.
                return failures == 0
                    ? StepExecuteResult.Success
                    : StepExecuteResult.ErrorResult($"{failures} assertion(s) failed", content);
            }
        }

        /// <summary>
        /// Returns the value an assertion inspects. StatusCode gives the integer as invariant text,
        /// such as "404". Header gives null when the header is missing. JsonProperty parses the
        /// body on every call and applies Property as a SelectToken path: a string token comes back
        /// without quotes, the number 5 as "5", and an object as compact JSON. Body text that is
        /// not JSON makes JToken.Parse throw. Any other type returns the whole body.
        /// </summary>
        private static string GetActual(WebApiTestStepHandlerAssertion assertion, HttpWebResponse response, string content)
        {
            switch (assertion.Type)
            {
                case WebApiTestStepHandlerAssertionType.StatusCode:
                    return ((int)response.StatusCode).ToString(CultureInfo.InvariantCulture);
                case WebApiTestStepHandlerAssertionType.Header:
                    return response.Headers[assertion.Property];
                case WebApiTestStepHandlerAssertionType.JsonProperty:
                    var token = JToken.Parse(content).SelectToken(assertion.Property ?? string.Empty);
                    return token == null ? null : (token.Type == JTokenType.String ? token.ToObject<string>() : token.ToString(Newtonsoft.Json.Formatting.None));
                default:
                    return content;
            }
        }

        /// <summary>
        /// Equals (the default branch) and NotEquals are ordinal and null-aware, so a null actual
        /// only equals a null expected. Contains and StartsWith fail when either side is null.
        /// GreaterThan and LessThan parse both sides as invariant decimals with thousands
        /// separators allowed, so actual "1,250.5" is greater than expected "1000". If either side
        /// fails to parse, the result is false.
        /// </summary>
        private static bool Compare(string actual, WebApiTestStepHandlerAssertionComparison comparison, string expected)
        {
            switch (comparison)
            {
                case WebApiTestStepHandlerAssertionComparison.NotEquals:
                    return !string.Equals(actual, expected, StringComparison.Ordinal);
                case WebApiTestStepHandlerAssertionComparison.Contains:
                    return actual != null && expected != null && actual.Contains(expected);
                case WebApiTestStepHandlerAssertionComparison.StartsWith:
                    return actual != null && expected != null && actual.StartsWith(expected, StringComparison.Ordinal);
                case WebApiTestStepHandlerAssertionComparison.GreaterThan:
                case WebApiTestStepHandlerAssertionComparison.LessThan:
                    if (!decimal.TryParse(actual, NumberStyles.Number, CultureInfo.InvariantCulture, out var a) ||
                        !decimal.TryParse(expected, NumberStyles.Number, CultureInfo.InvariantCulture, out var e))
                        return false;
                    return comparison == WebApiTestStepHandlerAssertionComparison.GreaterThan ? a > e : a < e;
                default:
                    return string.Equals(actual, expected, StringComparison.Ordinal);
            }
        }
    }
}
