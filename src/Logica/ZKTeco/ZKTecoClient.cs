/*
 * Wraps a JWT-protected personnel and device REST API: it reads, creates and updates terminals,
 * employees, the company, departments and areas, triggers device resyncs and reads access
 * transactions. Every public method first awaits GetAuthToken, which keeps one token in static
 * fields for a day. Each method then builds an HttpRequestMessage from the configured base URL,
 * adds the "JWT " Authorization header, serializes any body with Newtonsoft.Json and hands it to
 * Send. Send logs the request, posts it through the shared HttpClient, and turns the response into
 * an Ok or Error Result. Failures come back as Result errors with messages, not exceptions, except
 * where the underlying calls themselves throw.
 */
using IntegracoesDeDados.Logica.ZKTeco.Data;
using MicroIO.Core.Extensions;
using MicroIO.Core.Types;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IntegracoesDeDados.Logica.ZKTeco {
  /// <summary>
  /// All members are static, so the token, its fetch time and the HTTP client are shared by every
  /// caller in the process.
  /// </summary>
  public class ZKTecoClient {
    /// <summary>
    /// A single HttpClient is reused for every request instead of creating one per call.
    /// </summary>
    private static readonly HttpClient s_client = new HttpClient();
    private static Logger s_log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// An empty string means no token has been fetched yet. Request methods read this field
    /// directly after GetAuthToken succeeds, rather than reading the value that GetAuthToken
    /// returns.
    /// </summary>
    private static string s_authToken = "";
    /// <summary>
    /// The initial value does not matter on its own, because the empty token already forces the
    /// first fetch.
    /// </summary>
    private static DateTime s_tokenFetchDate = DateTime.Now;

    /// <summary>
    /// Returns Ok without calling the server while a token exists and is less than one day old. For
    /// example, a token fetched 23 hours ago is reused, and one fetched 25 hours ago is replaced.
    /// On a cache hit the returned AuthTokenResponse is a new, empty object, so callers must use
    /// s_authToken and not result.Value.
    /// </summary>
    private static async Task<Result<AuthTokenResponse>> GetAuthToken() {
      if (!string.IsNullOrEmpty(s_authToken) && s_tokenFetchDate.AddDays(1) > DateTime.Now)
        return Result.NewOk<AuthTokenResponse>(new AuthTokenResponse());

      AuthTokenRequest authTokenRequest = new AuthTokenRequest {
        Username = App.Parametros.Biometria.WDMSAPIUsername,
        Password = App.Parametros.Biometria.WDMSAPIPassword
      };

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/jwt-api-token-auth/");
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(authTokenRequest);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      // The login post carries no Authorization header, since no token exists yet for this
      // request.
      Result<AuthTokenResponse> result = await Send<AuthTokenResponse>(msg);
      // The cache changes only on success. A failed login leaves any earlier token and its fetch
      // time as they were, and returns the error to the caller.
      if (result.Ok) {
        s_authToken = result.Value.Token;
        s_tokenFetchDate = DateTime.Now;
      }
      return result;
    }

    /// <summary>
    /// Shared transport for every call. It logs the URL, headers and body, sends the request, and
    /// on success deserializes the JSON body into T. Otherwise it returns an Error whose message is
    /// the reason phrase, then " -&gt; ", then the response body. No exception handling is done
    /// here, so exceptions from SendAsync or the JSON deserializer reach the caller.
    /// </summary>
    private static async Task<Result<T>> Send<T>(HttpRequestMessage msg) {
      s_log.Debug("ZKTeco | Request > URL | " + msg.RequestUri.OriginalString);
      // The Authorization header is left out of this log line, so the JWT is not written to the
      // debug log.
      s_log.Debug("ZKTeco | Request > Headers | " + string.Join(Environment.NewLine, msg.Headers.Where(h => h.Key != "Authorization").Select(h => h.Key + ": " + string.Join(", ", h.Value))));
      if (msg.Content != null)
        s_log.DebugSanitized("ZKTeco | Request > Content | " + await msg.Content.ReadAsStringAsync());

      // The using block disposes the response once its body has been read on either path.
      using (HttpResponseMessage response = await s_client.SendAsync(msg)) {
        // The success test is the local rule below, not the response's own success property.
        if (IsSuccessStatusCode((int)response.StatusCode)) {
          string responseString = await response.Content.ReadAsStringAsync();
          s_log.DebugSanitized($"[{msg.RequestUri}] Received response: {responseString}");
          T responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseString);
          return Result.NewOk<T>(responseObject);
        }

        // On an error status the body is still read, because the server's error text becomes part
        // of the Result message.
        string errorMessage = await response.Content.ReadAsStringAsync();
        s_log.Debug($"[{msg.RequestUri}] [{response.ReasonPhrase}] Received error: {errorMessage}");
        return Result.Error<T>(response.ReasonPhrase + " -> " + errorMessage);
      }
    }

    /// <summary>
    /// Any code below 400 counts as success. For example, 201 and 302 return true and 400 and 500
    /// return false.
    /// </summary>
    private static bool IsSuccessStatusCode(int statusCode) {
      return statusCode < 400;
    }

    /// <summary>
    /// Returns the first terminal that the list call matched. When the list is empty,
    /// FirstOrDefault yields null and the result is still Ok, so callers must check Value for null.
    /// </summary>
    public static async Task<Result<Terminal>> Terminal(string serialNumber) {
      Result<TerminalList> result = await TerminalList(serialNumber);
      if (!result.Ok)
        return Result.Error<Terminal>(result.Message);
      return Result.NewOk(result.Value.Terminals.FirstOrDefault());
    }

    /// <summary>
    /// Filters the terminal list by serial number through the sn query parameter. The serial number
    /// is appended to the URL as given.
    /// </summary>
    public static async Task<Result<TerminalList>> TerminalList(string serialNumber) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<TerminalList>(result.Message);

      //  https://ip_addr/iclock/api/terminals/?format=api&sn=CAFF87157****
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/terminals/?sn=" + serialNumber);
      // The header value is the "JWT " prefix followed by the cached token. Every authenticated
      // request below uses this same form.
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<TerminalList>(msg);
    }

    /// <summary>
    /// Obtem os dados do terminal identificado por <paramref name="terminal"/> na API ZKTeco
    /// </summary>
    /// <param name="terminal"></param>
    /// <returns></returns>
    public static async Task<Result<Terminal>> TerminalRead(DOBioTerminal terminal) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok) return Result.Error<Terminal>(result.Message);

      // Addresses the terminal by its stored ZKTecoID, followed by a trailing slash.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/terminals/" + terminal.ZKTecoID + "/");

      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<Terminal>(msg);
    }

    /// <summary>
    /// Actualiza os dados do terminal <paramref name="terminal"/> na API ZKTeco
    /// </summary>
    /// <param name="terminal"></param>
    /// <returns></returns>
    public static async Task<Result<TerminalCU>> TerminalUpdate(DOBioTerminal terminal) {
      // The token is fetched before the access point check, so a terminal without an access point
      // still costs a login when the cached token has expired.
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<TerminalCU>(result.Message);

      // The terminal must be linked to an access point that has its own ZKTecoID, because that ID
      // becomes the terminal's area. A missing link anywhere in the chain returns an error naming
      // the terminal.
      if (terminal.AcessoTerminal?.AcessoPonto?.ZKTecoID == null)
        return Result.Error<TerminalCU>("ZKTecoClient | TerminalUpdate | Terminal " + terminal.Nome + ": Sem Ponto de Acesso");

      // Only the alias (the terminal name) and the area ID are sent in this update.
      TerminalCU terminalCreate = new TerminalCU {
        Alias = terminal.Nome,
        Area = terminal.AcessoTerminal.AcessoPonto.ZKTecoID.Value,
      };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(terminalCreate);

      // PUT replaces the terminal record stored under its ZKTecoID.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Put, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/terminals/" + terminal.ZKTecoID + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<TerminalCU>(msg);
    }

    /// <summary>
    /// Posts a list of terminal IDs to the upload_all action. Reload below posts the same body
    /// shape to reload_data_to_device.
    /// </summary>
    public static async Task<Result<ZKTecoResult>> TerminalUploadAll(List<long> terminalIDs) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<ZKTecoResult>(result.Message);

      // Both terminal actions wrap the IDs in a TerminalIDs object, so the JSON body is an object
      // rather than a bare array.
      TerminalIDs terminals = new TerminalIDs() { Terminals = terminalIDs };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(terminals);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/terminals/upload_all/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<ZKTecoResult>(msg);
    }

    public static async Task<Result<ZKTecoResult>> TerminalReloadData(List<long> terminalIDs) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<ZKTecoResult>(result.Message);

      TerminalIDs terminals = new TerminalIDs() { Terminals = terminalIDs };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(terminals);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/terminals/reload_data_to_device/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<ZKTecoResult>(msg);
    }

    /// <summary>
    /// Reads one page of employees for a company code. The page size is fixed at 100, so page 3
    /// asks for the third block of 100 records.
    /// </summary>
    public static async Task<Result<EmployeeList>> EmployeeList(string companyCode, int page) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<EmployeeList>(result.Message);

      // http://ip_addr/personnel/api/employees/?page=1&company_code=xxxxx&page_size=100
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, App.Parametros.Biometria.WDMSAPIUrl + $"/personnel/api/employees/?company_code={companyCode}&page={page}&page_size=100");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<EmployeeList>(msg);
    }

    /// <summary>
    /// Checks run in a set order. A null or zero Processo is rejected before any network call. Then
    /// the token is fetched, and then enrolment and establishment are checked. The employee code
    /// sent is Processo as a string.
    /// </summary>
    public static async Task<Result<EmployeeCU>> EmployeeCreate(DOUtilizador utilizador) {
      if (utilizador.Processo == null || utilizador.Processo == 0)
        return Result.Error<EmployeeCU>("ZKTeco | Create | UtilizadorID " + utilizador.ID + ": Sem Processo");

      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<EmployeeCU>(result.Message);

      // An enrolment record with ID 0 is treated as not enrolled.
      if (utilizador.UtilizadorAnoLetivo.ID == 0)
        return Result.Error<EmployeeCU>("ZKTeco | Create | Utilizador não inscrito");


      // The department is the ZKTecoID of the user's establishment. A missing reference becomes 0
      // through GetValueOrDefault, and a department of 0 is rejected just below.
      long department = DOEstablecimento.GetByID(utilizador.refEstabelecimento.GetValueOrDefault()).ZKTecoID.GetValueOrDefault();
      if (department == 0)
        return Result.Error<EmployeeCU>("ZKTeco | Create | Utilizador sem estabelecimento associado");

      List<long> areaList = new List<long>();
      bool devPrivilage = false;
      // Collects areas from every group that has a schedule, through that schedule's access
      // entries. Groups without a schedule and entries without an access point are skipped.
      foreach (DOUtilizadorGrupo grupo in utilizador.Grupos) {
        if (grupo.HorarioUtilizadoresGrupo == null)
          continue;

        foreach (DOUtilizadorGrupoAcessos utilizadorGrupoAcesso in grupo.HorarioUtilizadoresGrupo.UtilizadorGrupoAcessos) {
          if (utilizadorGrupoAcesso.AcessoPonto == null)
            continue;

          // Each area ID is added only once. For example, access points with IDs 5, 7 and 5 give
          // the list [5, 7].
          if (utilizadorGrupoAcesso.AcessoPonto.ZKTecoID != null && !areaList.Contains(utilizadorGrupoAcesso.AcessoPonto.ZKTecoID.Value))
            areaList.Add(utilizadorGrupoAcesso.AcessoPonto.ZKTecoID.Value);
          // Once one terminal reports the user as admin, the flag stays true and no more IsAdmin
          // calls are made.
          if (!devPrivilage && utilizadorGrupoAcesso.AcessoPonto.BioTerminal != null)
            devPrivilage = utilizadorGrupoAcesso.AcessoPonto.BioTerminal.IsAdmin(utilizador);
        }
      }
      // A user with no mapped areas still gets the configured default area, so Area is never sent
      // empty.
      if (areaList.Count == 0)
        areaList.Add(App.Parametros.Biometria.WDMSAPIDefaultArea);

      // FirstName is capped at 25 characters through SafeSubstring. DevPrivilege is 14 for admins
      // and 0 otherwise.
      EmployeeCU employeeCreate = new EmployeeCU {
        EmpCode = utilizador.Processo.ToString(),
        FirstName = utilizador.PrimeiroUltimoNome.SafeSubstring(25),
        Department = department,
        Company = App.Parametros.Biometria.WDMSAPICompany,
        Area = areaList,
        // 0 ~ Normal user, 2 ~ Enroller, 6 ~ Manager, 14 ~ Super Manager
        DevPrivilege = devPrivilage ? 14 : 0,
        DevicePassword = utilizador.CustomUtilizador.PassBio,
      };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(employeeCreate);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/employees/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      // DebugSanitized is used here because the JSON includes the device password.
      s_log.DebugSanitized("ZKTeco | Users > Create | " + utilizador.GetCustomUtilizador().ZKTecoID + " | Processo: " + utilizador.Processo + " | " + json);
      return await Send<EmployeeCU>(msg);
    }

    /// <summary>
    /// Builds the same payload as EmployeeCreate with the same checks, but PUTs it to the
    /// employee's stored ZKTecoID and logs each area it adds.
    /// </summary>
    public static async Task<Result<EmployeeCU>> EmployeeUpdate(DOUtilizador utilizador) {
      if (utilizador.Processo == null || utilizador.Processo == 0)
        return Result.Error<EmployeeCU>("ZKTeco | Update | Utilizador sem processo associado");

      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<EmployeeCU>(result.Message);

      List<long> areaList = new List<long>();
      bool devPrivilage = false;

      if (utilizador.UtilizadorAnoLetivo.ID == 0)
        return Result.Error<EmployeeCU>("ZKTeco | Update | Utilizador não inscrito");

      long department = DOEstablecimento.GetByID(utilizador.refEstabelecimento.GetValueOrDefault()).ZKTecoID.GetValueOrDefault();
      if (department == 0)
        return Result.Error<EmployeeCU>("ZKTecoClient | EmployeeUpdate | Utilizador " + utilizador.Processo + ": Sem Estabelecimento associado");

      foreach (DOUtilizadorGrupo grupo in utilizador.Grupos) {
        if (grupo.HorarioUtilizadoresGrupo == null)
          continue;

        foreach (DOUtilizadorGrupoAcessos utilizadorGrupoAcesso in grupo.HorarioUtilizadoresGrupo.UtilizadorGrupoAcessos) {
          if (utilizadorGrupoAcesso.AcessoPonto == null)
            continue;

          if (utilizadorGrupoAcesso.AcessoPonto.ZKTecoID != null && !areaList.Contains(utilizadorGrupoAcesso.AcessoPonto.ZKTecoID.Value)) {
            areaList.Add(utilizadorGrupoAcesso.AcessoPonto.ZKTecoID.Value);
            // Logs the access point name each time a new area is added. Duplicates are not logged
            // again.
            s_log.Debug("ZKTeco | Users > Update | " + utilizador.GetCustomUtilizador().ZKTecoID + " | Processo: " + utilizador.Processo + " | Adicionada area: " + utilizadorGrupoAcesso.AcessoPonto.Nome);
          }
          if (!devPrivilage && utilizadorGrupoAcesso.AcessoPonto.BioTerminal != null)
            devPrivilage = utilizadorGrupoAcesso.AcessoPonto.BioTerminal.IsAdmin(utilizador);
        }
      }
      if (areaList.Count == 0) {
        s_log.Debug("ZKTeco | Users > Update | Nenhuma area adicionada");
        areaList.Add(App.Parametros.Biometria.WDMSAPIDefaultArea);
      }

      EmployeeCU employeeCreate = new EmployeeCU {
        Company = App.Parametros.Biometria.WDMSAPICompany,
        EmpCode = utilizador.Processo.ToString(),
        FirstName = utilizador.PrimeiroUltimoNome.SafeSubstring(25),
        Department = department,
        Area = areaList,
        // 0 ~ Normal user, 2 ~ Enroller, 6 ~ Manager, 14 ~ Super Manager
        DevPrivilege = devPrivilage ? 14 : 0,
        DevicePassword = utilizador.CustomUtilizador.PassBio,
      };

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(employeeCreate);

      // The target record is the ZKTecoID from GetCustomUtilizador, while the employee code in the
      // body is still Processo.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Put, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/employees/" + utilizador.GetCustomUtilizador().ZKTecoID + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      s_log.DebugSanitized("ZKTeco | Users > Update | " + utilizador.GetCustomUtilizador().ZKTecoID + " | Processo: " + utilizador.Processo + " | " + json);
      return await Send<EmployeeCU>(msg);
    }

    /// <summary>
    /// Deletes the employee addressed by its stored ZKTecoID. Unlike create and update, no Processo
    /// check is made. The response body is deserialized as EmployeeCU.
    /// </summary>
    public static async Task<Result<EmployeeCU>> EmployeeDelete(DOUtilizador utilizador) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok) return Result.Error<EmployeeCU>(result.Message);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Delete, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/employees/" + utilizador.GetCustomUtilizador().ZKTecoID + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      s_log.Debug("ZKTeco | Users > Delete | " + utilizador.GetCustomUtilizador().ZKTecoID + " | Processo: " + utilizador.Processo);
      return await Send<EmployeeCU>(msg);
    }

    /// <summary>
    /// Asks the server to push the listed employees to the devices again, with the IDs wrapped in
    /// an EmployeeIDs object.
    /// </summary>
    public static async Task<Result<ZKTecoResult>> EmployeeResync(List<long> employeeIDs) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok) return Result.Error<ZKTecoResult>(result.Message);

      EmployeeIDs employees = new EmployeeIDs() { Employees = employeeIDs };

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(employees);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/employees/resync_to_device/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<ZKTecoResult>(msg);
    }

    /// <summary>
    /// Reads the company record stored under the configured company code.
    /// </summary>
    public static async Task<Result<Company>> Company(long id) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<Company>(result.Message);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/company/" + App.Parametros.Biometria.WDMSAPICompany + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<Company>(msg);
    }

    /// <summary>
    /// Creates the company from the single school record, using the school's NIF as the company
    /// code and its name as the company name.
    /// </summary>
    public static async Task<Result<Company>> CompanyCreate() {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<Company>(result.Message);

      DOEscola escola = DOEscola.Get();
      Company company = new Company {
        CompanyCode = escola.NIF,
        CompanyName = escola.Nome,
      };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(company);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/company/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<Company>(msg);
    }

    /// <summary>
    /// Sends the same NIF and name payload as CompanyCreate, but as a PUT to the configured company
    /// code.
    /// </summary>
    public static async Task<Result<Company>> CompanyUpdate() {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<Company>(result.Message);

      DOEscola escola = DOEscola.Get();
      Company company = new Company {
        CompanyCode = escola.NIF,
        CompanyName = escola.Nome,
      };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(company);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Put, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/company/" + App.Parametros.Biometria.WDMSAPICompany + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<Company>(msg);
    }

    /// <summary>
    /// Creates a department from an establishment, using IDMISI as the department code and the
    /// establishment name as the department name, under the configured company.
    /// </summary>
    public static async Task<Result<DepartmentResponse>> DepartmentCreate(DOEstablecimento estabelecimento) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<DepartmentResponse>(result.Message);

      DepartmentCU department = new DepartmentCU {
        DeptCode = estabelecimento.IDMISI.ToString(),
        DeptName = estabelecimento.Nome,
        Company = App.Parametros.Biometria.WDMSAPICompany
      };
      string json = Newtonsoft.Json.JsonConvert.SerializeObject(department);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/departments/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<DepartmentResponse>(msg);
    }

    public static async Task<Result<DepartmentResponse>> DepartmentUpdate(DOEstablecimento estabelecimento) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<DepartmentResponse>(result.Message);

      DepartmentCU department = new DepartmentCU {
        DeptCode = estabelecimento.IDMISI.ToString(),
        DeptName = estabelecimento.Nome,
        Company = App.Parametros.Biometria.WDMSAPICompany,
      };

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(department);

      // The update is addressed by the establishment's ZKTecoID, while the code in the body stays
      // IDMISI.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Put, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/departments/" + estabelecimento.ZKTecoID + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<DepartmentResponse>(msg);
    }

    /// <summary>
    /// Returns the first area matching the code, or Ok with a null Value when none matches, just as
    /// Terminal does.
    /// </summary>
    public static async Task<Result<Area>> Area(string areaCode) {
      Result<AreaList> result = await AreaList(areaCode);
      if (!result.Ok)
        return Result.Error<Area>(result.Message);
      return Result.NewOk(result.Value.Areas.FirstOrDefault());
    }

    /// <summary>
    /// Looks up areas by code inside the configured company.
    /// </summary>
    public static async Task<Result<AreaList>> AreaList(string areaCode) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<AreaList>(result.Message);

      // The area code is URL-encoded, so reserved characters in it stay part of the value.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/areas/?area_code=" + Uri.EscapeDataString(areaCode) + "&company=" + App.Parametros.Biometria.WDMSAPICompany);
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<AreaList>(msg);
    }

    /// <summary>
    /// Creates an area for an access point. The access point's name is used for both the code and
    /// the name.
    /// </summary>
    public static async Task<Result<AreaCU>> AreaCreate(DOAcessoPonto acessoPonto) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<AreaCU>(result.Message);

      // Because the code is the access point name, renaming an access point changes its area code
      // when AreaUpdate runs.
      AreaCU areaCreateRequest = new AreaCU {
        AreaCode = acessoPonto.Nome,
        AreaName = acessoPonto.Nome,
        Company = App.Parametros.Biometria.WDMSAPICompany,
      };

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(areaCreateRequest);

      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/areas/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<AreaCU>(msg);
    }

    public static async Task<Result<AreaCU>> AreaUpdate(DOAcessoPonto acessoPonto) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<AreaCU>(result.Message);

      AreaCU areaCreateRequest = new AreaCU {
        AreaCode = acessoPonto.Nome,
        AreaName = acessoPonto.Nome,
        Company = App.Parametros.Biometria.WDMSAPICompany,
      };

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(areaCreateRequest);

      // The update is addressed by the access point's stored ZKTecoID.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Put, App.Parametros.Biometria.WDMSAPIUrl + "/personnel/api/areas/" + acessoPonto.ZKTecoID + "/");
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      msg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
      return await Send<AreaCU>(msg);
    }

    /// <summary>
    /// Reads up to 10000 transactions for the terminal's serial number, sent after the terminal's
    /// last log read time and in ascending upload time. LogAcessoUPD.Value throws when that time is
    /// null, so it must be set before this call.
    /// </summary>
    public static async Task<Result<TransactionList>> TransactionList(DOBioTerminal terminal) {
      Result<AuthTokenResponse> result = await GetAuthToken();
      if (!result.Ok)
        return Result.Error<TransactionList>(result.Message);

      // Logs a partir da data de leitura, ordenados por upload time ascendente
      string requestUri = App.Parametros.Biometria.WDMSAPIUrl + "/iclock/api/transactions/?"
        + "terminal_sn=" + terminal.ZKTecoSN + "&"
        + "upload_time_more_than=" + terminal.ActualizarUPD.LogAcessoUPD.Value.ToString("yyyy-MM-dd HH:mm:ss") + "&"
        + "page_size=10000&"
        + "ordering=upload_time";

      s_log.Debug("Get Transaction: " + requestUri);

      // The URL string is logged just above before the request is built.
      HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, requestUri);
      msg.Headers.Add("Authorization", "JWT " + s_authToken);
      return await Send<TransactionList>(msg);
    }
  }
}
