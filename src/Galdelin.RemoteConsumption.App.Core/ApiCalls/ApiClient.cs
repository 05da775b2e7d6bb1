/*
 * Every public method names an HTTP verb and a relative path and passes through the string Send,
 * which builds the absolute address, attaches the stored token and a JSON body when present, and
 * returns the response text. The generic Send adds only the Newtonsoft.Json parsing of that text
 * into the asked type. The token lives in one static field, so every caller shares the login of
 * whoever logged in last. A null base address for the current mode makes the Uri constructor throw
 * before any request goes out.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Galdelin.RemoteConsumption.App.Core.Enums;
using Galdelin.RemoteConsumption.App.Core.Models;
using Newtonsoft.Json;

namespace Galdelin.RemoteConsumption.App.Core.ApiCalls
{
    /// <summary>
    /// Calls the backend with JSON bodies. App.Mode picks the Dev or Prod base address, which the
    /// platform sets at start; the token that Login receives goes with every later call. A refused
    /// call throws an HttpRequestException with the backend's message.
    /// </summary>
    public static class ApiClient
    {
        /// <summary>
        /// One HttpClient serves every call; all per-call headers go on each HttpRequestMessage, so
        /// nothing on the shared client changes between calls.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Null until a login succeeds; while it is null, Send adds no Authorization header.
        /// </summary>
        private static string _token;

        public static string DevBaseAddress { get; set; }

        public static string ProdBaseAddress { get; set; }

        /// <summary>
        /// A PIN login is one for the remembered user, so the name comes from App.Username; a full
        /// login sends the name that was typed.
        /// </summary>
        public static async Task Login(UserModel user, bool isPinLogin)
        {
            // Cleared first so the login request goes out without the previous token, and a failed
            // login leaves no token behind, since the assignment below never runs when Send
            // throws.
            _token = null;
            // A new UserModel is built, so the caller's object is left unchanged.
            var credentials = new UserModel { Username = isPinLogin ? App.Username : user.Username, Password = user.Password };
            // The backend answers with the token as a JSON string; parsing it as string strips the
            // surrounding quotes.
            _token = await Send<string>(HttpMethod.Post, "api/login", credentials);
        }

        public static Task<bool> IsAllowed() => Send<bool>(HttpMethod.Get, "api/user/allowed");

        public static Task<ObservableCollection<CarrierModel>> GetCarriers() => Send<ObservableCollection<CarrierModel>>(HttpMethod.Get, "api/carriers");

        public static Task<ObservableCollection<CarrierModel>> GetReturnedCarriers() => Send<ObservableCollection<CarrierModel>>(HttpMethod.Get, "api/carriers/returned");

        public static Task<ObservableCollection<CarrierLocationModel>> GetCarrierLocations() => Send<ObservableCollection<CarrierLocationModel>>(HttpMethod.Get, "api/carriers/locations");

        public static Task<CanUndoConsumptionModel> CanUndoConsumption(int carrierId) => Send<CanUndoConsumptionModel>(HttpMethod.Get, $"api/carriers/{carrierId}/undo");

        public static Task UndoConsumption(int carrierId) => Send(HttpMethod.Post, $"api/carriers/{carrierId}/undo");

        public static Task ConsumeCarrier(int carrierId, CreateConsumptionModel consumption) => Send(HttpMethod.Post, $"api/carriers/{carrierId}/consumption", consumption);

        public static Task ReturnCarrier(int carrierId, CarrierReturnedModel returned) => Send(HttpMethod.Post, $"api/carriers/{carrierId}/return", returned);

        public static Task SaveCredentials(EditCredentialsModel credentials) => Send(HttpMethod.Post, "api/user/credentials", credentials);

        public static Task<UserInfoModel> GetUserInfo() => Send<UserInfoModel>(HttpMethod.Get, "api/user");

        public static Task SaveUserInfo(UserInfoModel userInfo) => Send(HttpMethod.Put, "api/user", userInfo);

        public static Task RequestPinReset(string username) => Send(HttpMethod.Post, "api/user/pinreset", new UserModel { Username = username });

        /// <summary>
        /// Returns the geocoding service's answer as it comes.
        /// </summary>
        public static Task<string> GetGeocode(string path) => Send(HttpMethod.Get, path);

        /// <summary>
        /// A body that is not valid JSON for T throws a Newtonsoft JsonException here, not an
        /// HttpRequestException.
        /// </summary>
        private static async Task<T> Send<T>(HttpMethod method, string path, object body = null)
        {
            return JsonConvert.DeserializeObject<T>(await Send(method, path, body));
        }

        private static async Task<string> Send(HttpMethod method, string path, object body = null)
        {
            // The mode is read on every call, so a change of App.Mode takes effect on the next
            // request.
            var baseAddress = App.Mode == AppMode.Dev ? DevBaseAddress : ProdBaseAddress;
            using (var request = new HttpRequestMessage(method, new Uri(new Uri(baseAddress), path)))
            {
                if (_token != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                // Calls without a body send no content; with one, the JSON goes as UTF-8 with
                // media type application/json.
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                using (var response = await Client.SendAsync(request))
                {
                    // The body is read before the status check, so a refusal can carry the
                    // backend's text in the exception.
                    var text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException(text);
                    return text;
                }
            }
        }
    }
}
