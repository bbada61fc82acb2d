/*
 * Talks HTTP to intercom panels. It reads the device's settings document from /api/s and its
 * firmware from /api/firmware, and writes settings back with PUT requests under /api. Each call
 * builds a URL from the address and an optional port and gets a client for the credentials from
 * HttpClientFactory. Many failures come back as null, default, false or a (false, message) pair.
 * After reading the document, GetApiAsync sorts its keyed collections, fetches the firmware and
 * marks whether the panel's running version meets the application's minimum. HttpUploadFile
 * separately posts a file as a multipart form through HttpWebRequest.
 */
#pragma warning disable format

using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared.Dtos;
using Microsoft.Extensions.Logging;

namespace Infinity.Server.Services.IntercomApi;

public static class ApiClient
{
	/// <summary>
	/// Replies are compared with this by exact string equality, so only this exact text counts as
	/// success.
	/// </summary>
	private const string INTERCOM_OK_REPLY = "{\"ret\":\"OK\"}";

	//sets it depending on appsetting settings
	public static int INTERCOM_API_TIMEOUT { get; set; }
	
    public static async Task<ApiD> GetApiAsync(IPAddress ipAddress, string username, string password, int? port)
    {
		// The IPAddress and string overloads only wrap the address in a throwaway Intercom and
		// defer to the Intercom overload.
		ApiD apiD = await GetApiAsync(new Intercom { IpAddress = ipAddress.ToString() }, username, password, port);

        return apiD;
	}

    public static async Task<ApiD> GetApiAsync(string ipAddress, string username, string password, int? port)
    {
		ApiD apiD = await GetApiAsync(new Intercom { IpAddress = ipAddress }, username, password, port);

        return apiD;
	}

	public static async Task<ApiD?> GetApiAsync(Intercom intercom, string? username, string? password, int? port)
	{
		// A missing address or a null username returns null before any request is made; an empty
		// username still passes this check.
		if (string.IsNullOrEmpty(intercom.IpAddress) || username == null)
		{
			return null;
		}

		string webport = port.HasValue ? $":{port}" : "";
		string url = $"http://{intercom.IpAddress}{webport}/api/s";

		var httpClient = HttpClientFactory.GetClient(username, password);

		try
        {
			// GetFromJsonAsync throws HttpRequestException on a non-success status, which the
			// catch below inspects; timeouts surface as TaskCanceledException, which is not caught
			// here and reaches the caller.
			var results = await httpClient.GetFromJsonAsync<ApiD>(url);
			if (results != null)
			{
				// Sorting runs before the firmware lookup; the firmware step only adds fields and
				// does not touch the sorted collections.
				SortCollections(results);
				await SetFirmwareInfo(intercom, httpClient, webport, results);
			}

			return results;
		}
		catch (HttpRequestException e)
        {
            // Only a 401 becomes a marker object with UnAuthorized set; any other failing status
            // falls through to null.
            if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized) // Check for Unauthorized status code
                return new ApiD() { UnAuthorized = true };
		}

        return null;
    }

	private static async Task SetFirmwareInfo(Intercom intercom, HttpClient httpClient, string webport, ApiD results)
	{
		string firmwareUrl = $"http://{intercom.IpAddress}{webport}/api/firmware";
		string firmwareJson = "";
		int attemptCount = 0;

		// Requests again while the body is empty, up to five attempts; any non-empty body ends the
		// loop whatever its status code.
		while (string.IsNullOrEmpty(firmwareJson) && attemptCount < 5)
		{
			attemptCount++;
			var resp = await httpClient.GetAsync(firmwareUrl);
			firmwareJson = await resp.Content.ReadAsStringAsync();
		}

		// An attemptCount above one means at least one retry happened; for example, three calls
		// log a warning with 3.
		if (attemptCount > 1)
		{
			Serilog.Log.Warning("Retried {attempts} times to get firmware for {intercomIp}", attemptCount, intercom.IpAddress);
		}

		ApiFirmware? apiFirmware = null;
		try
		{
			// If all five attempts returned empty text, deserializing the empty string throws
			// JsonException, which is logged and leaves the firmware unset.
			apiFirmware = JsonSerializer.Deserialize<ApiFirmware>(firmwareJson);
		}
		catch (JsonException e)
		{
			Serilog.Log.Warning("Could not parse firmware for {intercomIp}: {message}", intercom.IpAddress, e.Message);
		}

		// When parsing fails, IsFirmwareValid keeps whatever value it already had rather than
		// being set to false.
		if (apiFirmware != null)
		{
			GetFirmwareInfo(apiFirmware, results);
		}
	}

    /// <summary>
    /// Rebuilds Main.Keys and Sources from their pairs ordered by key with the default string
    /// comparison, so keys sort as text: "1", "10", "2", not numerically.
    /// </summary>
    private static void SortCollections(ApiD results)
    {
		//some of the collections must be sorted, notably panel sources, keys, gpios
		results.Main.Keys = results.Main.Keys.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		results.Sources = results.Sources.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

    /// <summary>
    /// Stores the firmware on results and derives IsFirmwareValid. A null firmware gives false;
    /// otherwise the running bank's version is compared with the application's minimum.
    /// </summary>
    private static void GetFirmwareInfo(ApiFirmware? firmwareApi, ApiD? results)
    {
        if (firmwareApi != null && results != null)
        {
            results.ApiFirmware = firmwareApi;
            //get the latest firmware which is the firmware out of the 2 banks with the highest version number
            var latestFirmware = firmwareApi.CurrentBank == "0" ? firmwareApi.Bank0 : firmwareApi.Bank1;

            //validate firmware version number
            var validChars = new List<char>() { '0',
                '1',
                '2',
                '3',
                '4',
                '5',
                '6',
                '7',
                '8',
                '9',
                '0',
                '.',
            };

            string firmwareVersion = "";
            // Keeps the leading run of digits and dots and stops at the first other character, so
            // "2.4.1-rc3" yields "2.4.1".
            foreach (char c in latestFirmware)
            {
                if (!validChars.Contains(c))
                {
                    break;
                }

                firmwareVersion += c;
			}

            // If the text starts with a non-digit, firmwareVersion stays empty and IsFirmwareValid
            // keeps its prior value.
            if (!string.IsNullOrEmpty(latestFirmware) && firmwareVersion.Length >= 1)
            {
                var minFirmwareVesion = ApplicationConstants.GetMinumumFirmwareVersion();
                Version panelVersion = Version.Parse(firmwareVersion);
                var result = panelVersion.CompareTo(minFirmwareVesion);
                // A version equal to or above the minimum counts as valid; only a lower version is
                // marked invalid.
                if (result > 0)
                {
                    results.IsFirmwareValid = true;
				}
                else if (result < 0)
                {
                    results.IsFirmwareValid = false;
				}
                else if (result == 0)
                {
                    results.IsFirmwareValid = true;
				}
			}
        }
        else if (results != null)
        {
            results.IsFirmwareValid = false;
        }
    }

    /// <summary>
    /// Fetches /api/firmware and deserializes it as the caller's chosen type. An empty address, any
    /// non-success status, a timeout or an HttpRequestException all give default(T).
    /// </summary>
    public static async Task<T?> GetFirmwareAsync<T>(string? ipAddress, string? username, string? password, int? port)
        {
            if (string.IsNullOrEmpty(ipAddress)) return default(T?);

            string portstr = port.HasValue ? $":{port}" : "";
            string url = $"http://{ipAddress}{portstr}/api/firmware";

	        HttpClient httpClient = HttpClientFactory.GetClient(username, password);

            try
            {
                HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(url);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var content = await httpResponseMessage.Content.ReadAsStringAsync();

                    // Uses the serializer's default options, not serializerOptions.
                    return (T?)JsonSerializer.Deserialize(content, typeof(T));
                }
                else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return default(T?);
                }
            }
            catch (TaskCanceledException)
            {
                // timeout or cancellation
            }
            catch (HttpRequestException)
            {
                // more specific exceptions derived from this one
            }

            return default(T?);
        }

        /// <summary>
        /// Like the read overloads, these wrap the address in an Intercom and defer to the IDevice
        /// overload.
        /// </summary>
        public static async Task<bool> PutAsync<T>(IPAddress ipAddress, string url, T obj, string username, string password, int? port)
        {
			bool response = await PutAsync(new Intercom { IpAddress = ipAddress.ToString() }, url, obj, username, password, port); 

            return response;
		}

        public static async Task<bool> PutAsync<T>(string ipAddress, string url, T obj, string username, string password, int? port)
        {
			bool response = await PutAsync(new Intercom { IpAddress = ipAddress }, url, obj, username, password, port);

            return response;
		}

        public static async Task<bool> PutAsync<T>(IDevice? device, string url, T obj, string? username, string? password, int? port)
        {
	        if (string.IsNullOrEmpty(device?.IpAddress)) return false;

            string portstr = port.HasValue ? $":{port}" : "";
            string fullURL = $"http://{device.IpAddress}{portstr}/api{url}";

	        HttpClient httpClient = HttpClientFactory.GetClient(username, password);

	        try
	        {
                // Null properties are left out of the body, and the result reflects only the
                // status code, not the reply text.
                var response = await httpClient.PutAsJsonAsync(fullURL, obj, options: serializerOptions);
                return response.IsSuccessStatusCode;
	        }
	        catch (TaskCanceledException)
	        {
                return false;
	        }
	        catch (HttpRequestException)
	        {
                return false;
	        }
        }

		/// <summary>
		/// These overloads wrap the address in an Intercom and defer to the IDevice overload below.
		/// </summary>
		public static async Task<(bool Success, string ResultMessage)> PutAsync(IPAddress ipAddress, ApiD intercomApi, string username, string password, int? port, ILogger<IntercomApiService> log)
		{
			var response = await PutAsync(new Intercom { IpAddress = ipAddress.ToString() }, intercomApi, username, password, port, log);

	        return response;
		}

		public static async Task<(bool Success, string ResultMessage)> PutAsync(string ipAddress, ApiD intercomApi, string username, string password, int? port, ILogger<IntercomApiService> log)
		{
			var response = await PutAsync(new Intercom { IpAddress = ipAddress }, intercomApi, username, password, port, log);

	        return response;
		}

	    /// <summary>
	    /// Uploads the full settings document to /api/d, bounded by INTERCOM_API_TIMEOUT
	    /// milliseconds. Success needs the panel's exact OK reply; every other path returns false
	    /// with a readable reason.
	    /// </summary>
	    public static async Task<(bool Success, string ResultMessage)> PutAsync(IDevice? device, ApiD intercomApi, string? username, string? password, int? port, ILogger<IntercomApiService> log)
        {

			if (string.IsNullOrEmpty(device?.IpAddress) || username == null)
			{
				return (false, "Invalid input parameters");
			}

			string portstr = port.HasValue ? $":{port}" : "";
			var url = $"http://{device.IpAddress}{portstr}/api/d";

			HttpClient httpClient = HttpClientFactory.GetClient(username, password);
			// Declaring the content as ApiDSub makes System.Text.Json write only ApiDSub's
			// properties, so members that exist only on ApiD are not sent.
			JsonContent obj = JsonContent.Create<ApiDSub>(intercomApi, mediaType: null, options: serializerOptions);

			string? replyString = null;

			// The source is created before the try so the finally can dispose it; its timer starts
			// here, so serialization time counts toward the timeout.
			var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(ApiClient.INTERCOM_API_TIMEOUT));

			try
			{
				//since this file is put into FLASH storage on the intercom it may not be as fast
				//as required to serve the file request in a releatively fast time. Therefore set timeout

				var jsonString = JsonSerializer.Serialize<ApiDSub>(intercomApi, serializerOptions);

				// This text is used only to log the size in UTF-8 bytes; the JsonContent
				// serializes the body again when the request is sent.
				var byteCount = Encoding.UTF8.GetBytes(jsonString).Length;
				var formattedSize = byteCount.ToString("N0");   // Adds commas like 12,345

				log.LogInformation("WEBAPI -> {url} {formattedSize} bytes", url, formattedSize);
				var response = await httpClient.PutAsync(url, obj, cts.Token);

				replyString = await response.Content.ReadAsStringAsync();
				log.LogInformation("WEBAPI <- {url} {replyString}", url, replyString);

				//if returned string is not ok return false and just inform use.
				if (replyString == INTERCOM_OK_REPLY)
                {
					return (true, replyString);
				}
				else
                {
					Serilog.Log.Error("There was a problem uploading the API to panel {ip} reply string: {replyString}", device.IpAddress, replyString);
					return (false, replyString);
				}
			}
			catch (TaskCanceledException ex)
			{
				Serilog.Log.Error("There was a problem uploading the API to panel {ip}, action cancelled", device.IpAddress);

				// If this method's own token fired, the configured timeout elapsed; otherwise the
				// cancellation came from elsewhere, such as the HttpClient's own timeout.
				if (cts.IsCancellationRequested)
                {
					replyString = "Request was cancelled due to API timeout, it's possibly offline.";
				}
                else
                {
					replyString = "Request was cancelled for another reason: " + ex.Message;
				}

			}
			catch (HttpRequestException ex)
			{
				Serilog.Log.Error("There was a problem uploading the API to panel {ip}, http request exception: {message}", device.IpAddress, ex.Message);

				// A socket-level timeout is reported with the same offline message as the token
				// timeout.
				if (ex.InnerException is SocketException socketEx && socketEx.SocketErrorCode == SocketError.TimedOut)
                {
					replyString = "Request was cancelled due to API timeout, it's possibly offline.";
				}
                else
                {
					replyString = "HTTP request exception: " + ex.Message;
				}
			}
			catch (Exception ex)
			{
				replyString = "General exception: " + ex.Message;
                Serilog.Log.Logger.Error(ex, $"Failed uploading api contract to {url}");
			}
			finally
			{
				cts.Dispose();
			}

			// Reached only on failure paths; a null or empty reply is replaced so callers always
			// get a non-empty message.
			if (string.IsNullOrEmpty(replyString))
            {
				replyString = "Reply string is empty";
			}

			return (false, replyString ?? string.Empty);
		}

		/// <summary>
		/// Posts the fields in nvc followed by one file as multipart/form-data with the given
		/// credentials, and blocks until the response arrives. Empty url or file arguments throw
		/// before any request.
		/// </summary>
		public static void HttpUploadFile(string? url, string? file, string? paramName, string contentType, NameValueCollection nvc, string userName, string password)
		{
            if (string.IsNullOrEmpty(file)) throw new ArgumentNullException(nameof(file));

            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException(nameof(url));

            // The boundary is dashes followed by the current tick count in hex.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Each part is preceded by CRLF, two dashes and the boundary; the leading CRLF also
            // ends the previous part's body.
            byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;
            wr.Credentials = new NetworkCredential(userName, password);

            Stream rs = wr.GetRequestStream();

            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // Each field becomes its own part whose body is the value; with no fields, only the
            // boundary before the file part is written.
            foreach (string key in nvc.Keys)
            {
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                string formitem = string.Format(formdataTemplate, key, nvc[key]);
                byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                rs.Write(formitembytes, 0, formitembytes.Length);
            }
            rs.Write(boundarybytes, 0, boundarybytes.Length);

            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            // The filename attribute receives the file argument as passed, so a full path is sent
            // unchanged.
            string header = string.Format(headerTemplate, paramName, file, contentType);
            byte[] headerbytes = Encoding.UTF8.GetBytes(header);
            rs.Write(headerbytes, 0, headerbytes.Length);

            FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[4096];
            int bytesRead;
            // Streams the file in 4096-byte chunks instead of loading it whole.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                rs.Write(buffer, 0, bytesRead);
            }
            fileStream.Close();

            // The closing boundary ends with two extra dashes to mark the end of the form.
            byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            rs.Close();

            WebResponse? wresp = null;
            try
            {
                // Any exception here is rethrown unchanged, after closing the response if one was
                // obtained.
                wresp = wr.GetResponse();
                Stream stream2 = wresp.GetResponseStream();
                StreamReader reader2 = new StreamReader(stream2);
            }
            catch (Exception)
            {
                if (wresp != null)
                    wresp.Close();
                throw;
            }
        }

		// Serialisation settings for the JSON contract.

		private static readonly JsonSerializerOptions serializerOptions = new()
		{
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
    }
