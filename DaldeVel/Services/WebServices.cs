/*
 * Wraps the HTTP calls between the app and its PHP backend. Each method builds a multipart form,
 * often from the logged-in user and vehicle held in Helpers, and posts it to a ".php" endpoint
 * under BaseUrl. It then turns the reply into a model, a bool, an int or a status-carrying
 * Request<T>. Methods that go through PostRequest share its status handling and swallow every
 * exception. The rest call HttpClient directly and handle failures in different ways: some report
 * to SetError, some write to the console, and some let exceptions reach the caller. Methods that
 * read Helpers.CurrentUser, CurrentVehicle or CurrentHome need those set first, which in practice
 * means after login and vehicle selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DaldeVel.Models;
using DaldeVel.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.Services
{
    /// <summary>
    /// Stateless apart from BaseUrl, so every method opens its own HttpClient and can be called
    /// from any page without setup beyond the Helpers state it reads.
    /// </summary>
    public static class WebServices
    {
        /// <summary>
        /// Computed once, when the class is first used, from App.UrlBase and App.Folder, so later
        /// changes to those are not seen. Every relative path such as "login.php" resolves against
        /// it. By Uri rules, a base that does not end in "/" loses its last segment during that
        /// resolution.
        /// </summary>
        static string BaseUrl = App.UrlBase + App.Folder;

        #region General

        /// <summary>
        /// Shared POST path: appends ".php" to requestUri and posts the form to baseUrl, or to
        /// BaseUrl when that is null. It returns a Request&lt;T&gt; in one of three outcomes: built
        /// from the HTTP response on a non-success status, built from the parsed body, or marked
        /// Empy. Any exception from connecting, reading or parsing is caught and wrapped instead of
        /// thrown, so callers must check RequestStatus rather than use try/catch.
        /// </summary>
        private static async Task<Request<T>> PostRequest<T>(string requestUri, HttpContent content, string baseUrl = null)
        {
            // A fresh client per call, disposed when the method returns, so no headers or base
            // address leak between requests.
            using (HttpClient httpClient = new HttpClient())
            {
                var resp = new Request<T>();
                try
                {
                    httpClient.BaseAddress = new Uri(baseUrl ?? BaseUrl);
                    // For example, requestUri "getnewdelivery" posts to BaseUrl +
                    // "getnewdelivery.php".
                    HttpResponseMessage httpResponse = await httpClient.PostAsync(requestUri + ".php", content);

                    // The body is read before the status check, so a failing response still has
                    // its body read.
                    string json = await httpResponse.Content.ReadAsStringAsync();

                    // Ignoring null values and unknown members lets the server add or omit fields
                    // without breaking deserialization. Missing fields keep the model's defaults.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    // The status is checked first, so an error page body is never fed to the JSON
                    // parser.
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        resp = new Request<T>(httpResponse);
                    }
                    else if (!string.IsNullOrEmpty(json) && json != "null")
                    {
                        // A body that is exactly the text null is treated like an empty body and
                        // falls through to the Empy branch, just as a zero-length body does.
                        resp = new Request<T>(JsonConvert.DeserializeObject<T>(json, settings));
                    }
                    else
                    {
                        // Here resp is still the parameterless instance, so only the status is set
                        // and Dados keeps whatever that constructor leaves.
                        resp.RequestStatus = Request.Status.Empy;
                    }
                }
                catch (Exception ex)
                {
                    // Also catches JSON errors, such as a body that does not match T, so a
                    // malformed reply looks the same to callers as a network failure.
                    resp = new Request<T>(ex);
                }
                return resp;
            }
        }

        #endregion

        /// <summary>
        /// Fetches a CEP record with a plain GET. The service base comes from the DALDEVEL_CEP_URL
        /// environment variable, falling back to viacep.com.br. The HTTP status is not checked:
        /// whatever body comes back is deserialized. Any exception is written to the console and
        /// turned into null, so null is the only failure signal.
        /// </summary>
        public static async Task<CEP> GetCEP(string CEP)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The override must end with "/" because "ws/" is appended directly. CEP is
                    // inserted as given, so "01001000" yields base + "ws/01001000/json".
                    var url = (Environment.GetEnvironmentVariable("DALDEVEL_CEP_URL") ?? "https://viacep.com.br/") + "ws/" + CEP + "/json";
                    HttpResponseMessage httpResponse = await httpClient.GetAsync(url);

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    return JsonConvert.DeserializeObject<CEP>(await httpResponse.Content.ReadAsStringAsync(), settings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        #region Login

        /// <summary>
        /// Produces the lowercase hex MD5 of input, which GetUserAsync sends in place of the typed
        /// password. The text is encoded as ASCII, so any non-ASCII character becomes '?' before
        /// hashing, and two passwords that differ only in such characters hash alike.
        /// </summary>
        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                // MD5 gives 16 bytes; each becomes two hex digits, so the result is always 32
                // characters. For example, byte 0xAB gives "AB", which the final ToLower turns
                // into "ab".
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString().ToLower();
            }
        }

        /// <summary>
        /// Logs in by posting email, password, the fixed tipo "3" (the same value CreateAccount
        /// puts in Tipo_usuario and Verification sends), the app version and the autologin flag. On
        /// a normal login the typed password is hashed here. With autologin the pass argument is
        /// sent unchanged, so it must already be the hash.
        /// </summary>
        public static async Task<Request<User>> GetUserAsync(string email, string pass, bool autologin = false)
        {
            if (!autologin) pass = CreateMD5(pass);
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(email), "email");
            multiContent.Add(new StringContent(pass), "pass");
            multiContent.Add(new StringContent("3"), "tipo");
            multiContent.Add(new StringContent(App.VersaoN), "versao");
            // bool.ToString gives "True" or "False" with a capital letter, which is what the
            // server receives.
            multiContent.Add(new StringContent(autologin.ToString()), "autologin");

            return await PostRequest<User>("login", multiContent);
        }

        /// <summary>
        /// Posts only the user id to "admlogin"; no password or hash is sent.
        /// </summary>
        public static async Task<Request<User>> GetUserAsync(int id)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(string.Format("{0}", id)), "user");

            return await PostRequest<User>("admlogin", multiContent);
        }

        #endregion

        #region Delivery

        /// <summary>
        /// Fetches the list of deliveries near the given coordinates for the current user and
        /// vehicle. It throws NullReferenceException before any request if CurrentUser or
        /// CurrentVehicle is null, because that code runs outside PostRequest's try.
        /// </summary>
        public static async Task<Request<List<DeliveryHome>>> GetDeliveryAsync(double lat, double lng)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
            multiContent.Add(new StringContent(Helpers.CurrentVehicle.Id.ToString()), "vehicle");
            // double.ToString uses the current culture, so on a device with a decimal comma -23.55
            // would print as "-23,55". Replace turns it back into "-23.55" for the server.
            multiContent.Add(new StringContent(lat.ToString().Replace(',', '.')), "lat");
            multiContent.Add(new StringContent(lng.ToString().Replace(',', '.')), "lng");
            // The doubled braces are literal braces in string.Format, giving {"versao":
            // "<App.Versao>", "os": "<platform> - <OS version>"}. The values are not JSON-escaped,
            // so a quote inside them would break the JSON.
            multiContent.Add(new StringContent(string.Format("{{\"versao\": \"{0}\", \"os\": \"{1} - {2}\"}}", App.Versao, Device.RuntimePlatform, DeviceInfo.Version)), "app");

            return await PostRequest<List<DeliveryHome>>("getnewdelivery", multiContent);
        }

        /// <summary>
        /// Same endpoint and fields as the list overload plus an "id" field. The reply is parsed as
        /// a single DeliveryHome rather than a list, so the server must answer in that shape when
        /// id is present.
        /// </summary>
        public static async Task<Request<DeliveryHome>> GetDeliveryAsync(double lat, double lng, int id)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
            multiContent.Add(new StringContent(Helpers.CurrentVehicle.Id.ToString()), "vehicle");
            multiContent.Add(new StringContent(lat.ToString().Replace(',', '.')), "lat");
            multiContent.Add(new StringContent(lng.ToString().Replace(',', '.')), "lng");
            multiContent.Add(new StringContent(id.ToString().Replace(',', '.')), "id");
            multiContent.Add(new StringContent(string.Format("{{\"versao\": \"{0}\", \"os\": \"{1} - {2}\"}}", App.Versao, Device.RuntimePlatform, DeviceInfo.Version)), "app");

            return await PostRequest<DeliveryHome>("getnewdelivery", multiContent);
        }

        /// <summary>
        /// On any status other than Ok, Dados is replaced with an empty DeliveryHome, so callers
        /// can read its members without checking for null. They still need RequestStatus to tell a
        /// real result from the placeholder.
        /// </summary>
        public static async Task<Request<DeliveryHome>> GetDeliveryHomeAsync(int delivery)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(delivery.ToString()), "delivery");

            var resp = await PostRequest<DeliveryHome>("getdeliveryhome", multiContent);
            if (resp.RequestStatus != Request.Status.Ok) resp.Dados = new DeliveryHome();

            return resp;
        }

        /// <summary>
        /// Same pattern as GetDeliveryHomeAsync: a non-Ok result carries an empty list rather than
        /// null, so loops over Dados run zero times instead of throwing.
        /// </summary>
        public static async Task<Request<List<DeliveryAddress>>> GetDeliveryAddress(int delivery)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(delivery.ToString()), "delivery");

            var resp = await PostRequest<List<DeliveryAddress>>("getdeliveryaddress", multiContent);
            if (resp.RequestStatus != Request.Status.Ok) resp.Dados = new List<DeliveryAddress>();

            return resp;
        }

        /// <summary>
        /// Assigns the current user and vehicle to the given delivery. It sends the user's Pf_cpf
        /// as "doc" and the location as a JSON string. Non-Ok results carry an empty Delivery.
        /// </summary>
        public static async Task<Request<Delivery>> SetNewDeliveryman(int delivery, Location location)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(Helpers.CurrentUser.Pf_cpf.ToString()), "doc");
            multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
            multiContent.Add(new StringContent(Helpers.CurrentVehicle.Id.ToString()), "vehicle");
            multiContent.Add(new StringContent(delivery.ToString()), "delivery");
            // Location is serialized whole by Json.NET, so the server receives every public
            // property of the Xamarin.Essentials Location, not just latitude and longitude.
            multiContent.Add(new StringContent(JsonConvert.SerializeObject(location)), "position");
            var resp = await PostRequest<Delivery>("setnewdeliveryman", multiContent);
            if (resp.RequestStatus != Request.Status.Ok) resp.Dados = new Delivery();

            return resp;
        }

        /// <summary>
        /// Reports the current position together with app and OS info. The returned Request is
        /// discarded, and PostRequest catches everything, so a failed update is silent to the
        /// caller.
        /// </summary>
        public static async Task UpPosition(double latitude, double longitude)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(Helpers.CurrentUser.Pf_cpf.ToString()), "doc");
            multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
            multiContent.Add(new StringContent(Helpers.CurrentVehicle.Id.ToString()), "vehicle");
            multiContent.Add(new StringContent(latitude.ToString().Replace(',', '.')), "lat");
            multiContent.Add(new StringContent(longitude.ToString().Replace(',', '.')), "lng");
            multiContent.Add(new StringContent(string.Format("{{\"versao\": \"{0}\", \"os\": \"{1} - {2}\"}}", App.Versao, Device.RuntimePlatform, DeviceInfo.Version)), "app");

            // The type argument only decides how a reply body would be parsed. Any parse failure
            // ends up in the discarded Request as well.
            await PostRequest<Task>("setposition", multiContent);
        }

        /// <summary>
        /// Posts a status change for Helpers.CurrentHome.MyDelivery and returns the server's
        /// integer reply. Because PostRequest leaves Dados at default on any non-Ok outcome, a
        /// failure returns 0, the same value as an explicit zero reply. The catch only sees
        /// exceptions thrown while building the form, such as a null CurrentHome; those are
        /// reported through SetError.
        /// </summary>
        public static async Task<int> SetStatusAsync(int status, Location location, int progress, string ponto = "", string alerta = "", string code = "")
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();

                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(Helpers.CurrentHome.MyDelivery)), "delivery");
                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(location)), "position");
                    multiContent.Add(new StringContent(alerta), "alerta");
                    multiContent.Add(new StringContent(ponto), "ponto");
                    multiContent.Add(new StringContent(status.ToString()), "status");
                    multiContent.Add(new StringContent(code), "code");
                    // progress is sent only when positive. For 0 or a negative value the field is
                    // absent from the form, not sent as "0".
                    if (progress > 0) multiContent.Add(new StringContent(progress.ToString()), "progress");

                    var resp = await PostRequest<int>("setstatus", multiContent);
                    return resp.Dados;
                }
            }
            catch (System.Exception ex)
            {
                WebServices.SetError("WebServices", "SetStatusAsync", ex);
                return 0;
            }
        }

        #endregion

        #region Posts

        /// <summary>
        /// Registers a new account with optional photo streams. It changes the caller's User before
        /// sending: Tipo_usuario is set to 3 and Nome_visivel is copied from Pf_nome. The HTTP
        /// status is not checked, so an error body goes to the JSON parser, and a parse failure
        /// reaches the catch and returns null.
        /// </summary>
        public static async Task<User> CreateAccount(User User, System.IO.Stream Pessoa, System.IO.Stream CNH)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Headers.ContentType.MediaType = "multipart/form-data";

                    User.Tipo_usuario = 3;
                    User.Nome_visivel = User.Pf_nome;
                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(User)), "user");
                    // The part file names are fixed: the server always sees "p.jpg" and "cnh.jpg"
                    // whatever the stream holds. A null stream simply leaves its part out.
                    if (Pessoa != null) multiContent.Add(new StreamContent(Pessoa), "pessoa", "p.jpg");
                    if (CNH != null) multiContent.Add(new StreamContent(CNH), "cnh", "cnh.jpg");

                    HttpResponseMessage response = await client.PostAsync("createaccount.php", multiContent);
                    string json = await response.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    // This exact-text check must run before deserialization, because parsing "1"
                    // as a User would throw and end in the null branch instead.
                    if (json == "1") return new User { ID = 0 };
                    return JsonConvert.DeserializeObject<User>(json, settings);

                }
            }
            catch (Exception)
            {
                // null is the failed request; a user with ID 0 means the e-mail or CPF is in use.
                return null;
            }
        }

        /// <summary>
        /// Multi-step variant of CreateAccount that sends the step number as "etapa" and posts to
        /// "createaccount-parts.php". It has the same side effects on User. Here a reply of exactly
        /// "0" gives a User with ID 0, and any other body is parsed as the created User.
        /// </summary>
        public static async Task<User> CreateAccountParts(User User, int Etapa, System.IO.Stream Pessoa = null, System.IO.Stream CNH = null)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Headers.ContentType.MediaType = "multipart/form-data";

                    User.Tipo_usuario = 3;
                    User.Nome_visivel = User.Pf_nome;
                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(User)), "user");
                    multiContent.Add(new StringContent(Etapa.ToString()), "etapa");
                    if (Pessoa != null) multiContent.Add(new StreamContent(Pessoa), "pessoa", "p.jpg");
                    if (CNH != null) multiContent.Add(new StreamContent(CNH), "cnh", "cnh.jpg");

                    HttpResponseMessage response = await client.PostAsync("createaccount-parts.php", multiContent);
                    string json = await response.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    if (json != "0") return JsonConvert.DeserializeObject<User>(json, settings);
                    return new User { ID = 0 };

                }
            }
            catch (System.Exception ex)
            {
                // Unlike CreateAccount, a failure returns a blank User rather than null, and the
                // error is also reported to the server. Callers therefore cannot use null to
                // detect it.
                WebServices.SetError("WebServices", "CreateAccountParts", ex);
                return new User();
            }
        }

        /// <summary>
        /// Sends the whole User as JSON and reports success only when the body parses as the
        /// integer 1. int.TryParse accepts surrounding whitespace, so "1" or " 1\n" give true,
        /// while "true", "01x" or an empty body give false. Exceptions are reported through
        /// SetError and give false.
        /// </summary>
        public static async Task<bool> UpUser(User User)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();

                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(User)), "user");

                    HttpResponseMessage response = await client.PostAsync("postupuser.php", multiContent);
                    string content = await response.Content.ReadAsStringAsync();
                    var ret = 0;
                    return int.TryParse(content, out ret) && ret == 1;

                }
            }
            catch (System.Exception ex)
            {
                WebServices.SetError("WebServices", "UpUser", ex);
                return false;
            }

        }

        /// <summary>
        /// Requests a password recovery for the e-mail through PostRequest. Dados holds the parsed
        /// bool only when the status is Ok.
        /// </summary>
        public static async Task<Request<bool>> PostRecoveryPass(string email)
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(email), "email");

            return await PostRequest<bool>("postrecoverypass", multiContent);
        }

        /// <summary>
        /// Uploads a vehicle record with its document image and returns the server's Veiculo. Doc
        /// is required: a null stream makes StreamContent throw ArgumentNullException, which the
        /// catch turns into null after a console log, as it does for network or parse failures.
        /// </summary>
        public static async Task<Veiculo> RegisterVehicle(Veiculo veiculo, System.IO.Stream Doc)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Headers.ContentType.MediaType = "multipart/form-data";

                    multiContent.Add(new StringContent(JsonConvert.SerializeObject(veiculo)), "veiculo");
                    multiContent.Add(new StreamContent(Doc), "doc", "doc.jpg");

                    HttpResponseMessage response = await client.PostAsync("registervehicle.php", multiContent);
                    string content = await response.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    return JsonConvert.DeserializeObject<Veiculo>(content, settings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro " + ex?.ToString());
                return null;
            }
        }

        /// <summary>
        /// Fetches one vehicle of the current user. With id of 0 or less the "id" field is omitted,
        /// leaving the server to choose which vehicle to return. There is no try/catch and no
        /// status check, so network and JSON errors reach the caller.
        /// </summary>
        public static async Task<Veiculo> GetCar(int id)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(string.Format("{0}", Helpers.CurrentUser.ID)), "user");
                if (id > 0) multiContent.Add(new StringContent(string.Format("{0}", id)), "id");

                HttpResponseMessage response = await client.PostAsync("getcar.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<Veiculo>(content, settings);
            }
        }

        /// <summary>
        /// Lists the current user's vehicles. The body is parsed without any status or emptiness
        /// check, and exceptions propagate to the caller.
        /// </summary>
        public static async Task<List<Veiculo>> GetMyVehicles()
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");

                HttpResponseMessage response = await client.PostAsync("getmyvehicles.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<List<Veiculo>>(content, settings);
            }
        }

        /// <summary>
        /// Lists the current user's deliveries. The id is sent under "deliveryman", not "user" as
        /// most other calls here use. Exceptions propagate.
        /// </summary>
        public static async Task<List<DeliveryHome>> GetMyDeliveries()
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "deliveryman");

                HttpResponseMessage response = await client.PostAsync("getmydeliveries.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<List<DeliveryHome>>(content, settings);
            }
        }

        /// <summary>
        /// Loads chat messages for the current user. delivery and start are always sent, including
        /// their default 0, so the server receives "0" rather than a missing field.
        /// </summary>
        public static async Task<List<Mensagem>> GetChatHistoric(int delivery = 0, int start=0)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "deliveryman");
                multiContent.Add(new StringContent(delivery.ToString()), "delivery");
                multiContent.Add(new StringContent(start.ToString()), "start");

                HttpResponseMessage response = await client.PostAsync("getchathistoric.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<List<Mensagem>>(content, settings);
            }
        }

        /// <summary>
        /// Posts a message serialized as JSON. Success means the body is exactly "true": any
        /// difference in case or a trailing newline counts as failure. Exceptions propagate.
        /// </summary>
        public static async Task<bool> PostMessage(Mensagem mensagem)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(JsonConvert.SerializeObject(mensagem)), "mensagem");

                HttpResponseMessage response = await client.PostAsync("postmessage.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                return content == "true";
            }
        }

        /// <summary>
        /// Stores the push identifier for the current user, with success judged by the same exact
        /// "true" comparison as PostMessage.
        /// </summary>
        public static async Task<bool> UpPushID(string ID)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "id");
                multiContent.Add(new StringContent(ID), "push");

                HttpResponseMessage response = await client.PostAsync("uppushid.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                return content == "true";
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Builds its Request by hand with the same three outcomes as PostRequest, but Dados is
        /// always a new HistConf whenever the status is not Ok. Exceptions are also reported
        /// through SetError, so callers never see a null Dados.
        /// </summary>
        public static async Task<Request<HistConf>> GetMyPay()
        {
            using (HttpClient client = new HttpClient())
            {
                var resp = new Request<HistConf>();
                try
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                    multiContent.Add(new StringContent(Helpers.CurrentUser.Cobranca.ToString()), "cobranca");

                    HttpResponseMessage response = await client.PostAsync("getmypay.php", multiContent);
                    string json = await response.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    if (!response.IsSuccessStatusCode)
                    {
                        resp.RequestStatus = Request.Status.Error;
                        resp.Dados = new HistConf();
                    }
                    else if (!string.IsNullOrEmpty(json) && json != "null")
                    {
                        resp.RequestStatus = Request.Status.Ok;
                        resp.Dados = JsonConvert.DeserializeObject<HistConf>(json, settings);
                    }
                    else
                    {
                        resp.RequestStatus = Request.Status.Empy;
                        resp.Dados = new HistConf();
                    }
                }
                catch (System.Exception ex)
                {
                    resp.RequestStatus = Request.Status.Error;
                    resp.Dados = new HistConf();
                    WebServices.SetError("WebServices", "GetMyPay", ex);
                }
                return resp;
            }
        }

        /// <summary>
        /// Uploads an image for the current user, with type defaulting to "profile". The stream
        /// must not be null, and success means the body is exactly "1". There is no try/catch, so
        /// failures reach the caller.
        /// </summary>
        public static async Task<bool> PostUpImg(System.IO.Stream Pessoa, string type="profile")
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Headers.ContentType.MediaType = "multipart/form-data";

                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                multiContent.Add(new StringContent(type), "type");
                multiContent.Add(new StreamContent(Pessoa), "img", "p.jpg");

                HttpResponseMessage response = await client.PostAsync("postupimg.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();
                return content == "1";
            }
        }

        /// <summary>
        /// Fetches the current user's deliveries through PostRequest. Unlike GetDeliveryAddress, it
        /// leaves Dados as PostRequest set it on non-Ok outcomes.
        /// </summary>
        public static async Task<Request<List<DeliveryHome>>> GetMyDelivery()
        {
            var multiContent = new MultipartFormDataContent();

            multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");

            return await PostRequest<List<DeliveryHome>>("getmydelivery", multiContent);
        }

        /// <summary>
        /// The only call here that sends a GET with no form. It needs no logged-in user and parses
        /// the body unchecked, so exceptions reach the caller.
        /// </summary>
        public static async Task<Config> GetConfig()
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                HttpResponseMessage response = await client.GetAsync("getconfig.php");
                string json = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<Config>(json, settings);
            }
        }

        #endregion

        #region Pagamentos

        /// <summary>
        /// Posts the current user's id and Cobranca and parses the reply as a list of Movimentacao.
        /// Network and parse errors are not caught here.
        /// </summary>
        public static async Task<List<Movimentacao>> GetHistoric()
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                multiContent.Add(new StringContent(Helpers.CurrentUser.Cobranca.ToString()), "cobranca");

                HttpResponseMessage response = await client.PostAsync("gethistoric.php", multiContent);
                string json = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                if (string.IsNullOrEmpty(json) && json == "null") return null;
                return JsonConvert.DeserializeObject<List<Movimentacao>>(json, settings);
            }
        }

        /// <summary>
        /// Fetches deliveries for an invoice and month. A zero month or year is replaced from the
        /// device clock: (f, 5, 0) keeps month 5 and takes the current year, while (f) takes both
        /// from DateTime.Now. Non-Ok results carry an empty list.
        /// </summary>
        public static async Task<Request<List<DeliveryHome>>> GetHistoric(string Fatura, int mes = 0, int ano = 0)
        {
            using (HttpClient client = new HttpClient())
            {
                if (mes == 0) mes = DateTime.Now.Month;
                if (ano == 0) ano = DateTime.Now.Year;

                MultipartFormDataContent multiContent = new MultipartFormDataContent();

                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                multiContent.Add(new StringContent(Fatura), "fatura");
                multiContent.Add(new StringContent(string.Format("{0}", mes)), "mes");
                multiContent.Add(new StringContent(string.Format("{0}", ano)), "ano");

                var resp = await PostRequest<List<DeliveryHome>>("gethistoric", multiContent);
                if (resp.RequestStatus != Request.Status.Ok) resp.Dados = new List<DeliveryHome>();

                return resp;
            }
        }

        /// <summary>
        /// Same three outcomes and empty-list fallback as GetMyPay, but the try wraps the client
        /// creation too. Any exception, including a null CurrentUser, ends as Error with an empty
        /// list and a SetError report.
        /// </summary>
        public static async Task<Request<List<Pagamento>>> GetPayment(string Fatura)
        {
            var resp = new Request<List<Pagamento>>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                    multiContent.Add(new StringContent(Helpers.CurrentUser.Cobranca.ToString()), "cobranca");
                    multiContent.Add(new StringContent(Fatura), "fatura");

                    HttpResponseMessage response = await client.PostAsync("getpayment.php", multiContent);
                    string json = await response.Content.ReadAsStringAsync();

                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    if (!response.IsSuccessStatusCode)
                    {
                        resp.RequestStatus = Request.Status.Error;
                        resp.Dados = new List<Pagamento>();
                    }
                    else if (!string.IsNullOrEmpty(json) && json != "null")
                    {
                        resp.RequestStatus = Request.Status.Ok;
                        resp.Dados = JsonConvert.DeserializeObject<List<Pagamento>>(json, settings);
                    }
                    else
                    {
                        resp.RequestStatus = Request.Status.Empy;
                        resp.Dados = new List<Pagamento>();
                    }
                }
            }
            catch (System.Exception ex)
            {
                resp.RequestStatus = Request.Status.Error;
                resp.Dados = new List<Pagamento>();
                WebServices.SetError("WebServices", "GetPayment", ex);
            }
            return resp;
        }

        /// <summary>
        /// Declines a delivery for the current user. The location is sent as JSON under
        /// "localizacao", and success means the body is exactly "1". Exceptions propagate.
        /// </summary>
        public static async Task<bool> RefuseDelivery(int Delivery, Location Localizacao)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();

                multiContent.Add(new StringContent(Helpers.CurrentUser.ID.ToString()), "user");
                multiContent.Add(new StringContent(Delivery.ToString()), "delivery");
                multiContent.Add(new StringContent(JsonConvert.SerializeObject(Localizacao)), "localizacao");

                HttpResponseMessage response = await client.PostAsync("refusedelivery.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                return content == "1";
            }
        }

        /// <summary>
        /// The field name comes from desc, so Verification(x, "email") posts x under "email" along
        /// with the fixed tipo "3". Success means the body is exactly "true".
        /// </summary>
        public static async Task<bool> Verification(string value, string desc)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);

                MultipartFormDataContent multiContent = new MultipartFormDataContent();

                multiContent.Add(new StringContent(value), desc);
                multiContent.Add(new StringContent("3"), "tipo");

                HttpResponseMessage response = await client.PostAsync("verification.php", multiContent);
                string content = await response.Content.ReadAsStringAsync();

                return content == "true";
            }
        }
        /// <summary>
        /// Sends the page name, function name and exception message to "seterror.php". Being async
        /// void, it cannot be awaited: callers continue as soon as the first await yields and never
        /// learn whether the report arrived. Only Ex.Message is sent, with no stack trace. A null
        /// Ex throws inside the try and is handled like a network failure.
        /// </summary>
        public static async void SetError(string Page, string Function, Exception Ex)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(BaseUrl);

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    multiContent.Add(new StringContent(Page), "page");
                    multiContent.Add(new StringContent(Function), "function");
                    multiContent.Add(new StringContent(Ex.Message), "ex");


                    HttpResponseMessage response = await client.PostAsync("seterror.php", multiContent);
                    string content = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // A report that fails too (no network) is only written out: async void would crash the app.
                Console.WriteLine("Erro ao enviar o erro: " + ex.Message);
            }
        }
        #endregion
    }
}
