// Stand-in for the company backend's mobile/v2/*.php endpoints: each answer is computed from the
// data it holds (Db), by the rules the app relies on, in the form WebServices (DaldeVel) reads:
// JSON, a literal ("1", "true", "-1"), or an empty body where there is nothing.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server;

public class Backend
{
    public readonly Db Db;
    public readonly Dictionary<string, byte[]> Uploads = new();
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;

    /// <summary>Loads the seed; its dates are written relative to today (see Dates).</summary>
    public Backend(string seedJson)
    {
        Db = JsonSerializer.Deserialize<Db>(Dates(seedJson), Db.Json);
        foreach (var d in Db.Deliveries)
        {
            d.Addresses = d.Addresses.OrderBy(a => a.Posicao).ToList();
            foreach (var a in d.Addresses) a.Id_entrega = d.Id;
            var path = Path(d);
            if (d.Km == 0) d.Km = (float)Math.Round(path.Zip(path.Skip(1), (p, q) => Km(p.Latitude, p.Longitude, q.Latitude, q.Longitude)).Sum(), 1);
        }
        foreach (var p in Db.Payments) p.Cliente_Nome ??= ClientName(p.Id_delivery);
    }

    /// <summary>"@T-2 09:15" is two days ago at 09:15; "@M-1.10 14:00" the 10th of last month at 14:00.</summary>
    static string Dates(string s) => Regex.Replace(s, @"@([TM])(-?\d+)(?:\.(\d+))?(?: (\d\d:\d\d))?", m =>
    {
        var n = int.Parse(m.Groups[2].Value);
        var d = m.Groups[1].Value == "T" ? DateTime.Today.AddDays(n)
            : new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(n).AddDays(int.Parse(m.Groups[3].Value) - 1);
        if (m.Groups[4].Success) d = d.Add(TimeSpan.Parse(m.Groups[4].Value, Inv));
        return d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
    });

    public string Handle(string name, IFormCollection f) => name switch
    {
        "login" => Login(f),
        "getnewdelivery" => GetNewDelivery(f),
        "getdeliveryhome" => Find(I(f, "delivery")) is { } d ? J(Home(d)) : "",
        "getdeliveryaddress" => Many(Find(I(f, "delivery"))?.Addresses ?? new()),
        "setnewdeliveryman" => SetNewDeliveryman(f),
        "setposition" => SetPosition(f),
        "setstatus" => SetStatus(f),
        "refusedelivery" => Refuse(f),
        "getmydelivery" => Many(Db.Deliveries.Where(d => d.Id_entregador == I(f, "user") && d.Situacao is 1 or 2).Select(Home)),
        "createaccount" => CreateAccount(f),
        "createaccount-parts" => CreateAccountParts(f),
        "verification" => Verification(f),
        "postupuser" => PostUpUser(f),
        "postupimg" => PostUpImg(f),
        "uppushid" => UpPushId(f),
        "registervehicle" => RegisterVehicle(f),
        "getcar" => GetCar(f),
        "getmyvehicles" => Many(Vehicles(I(f, "user"))),
        "getchathistoric" => GetChatHistoric(f),
        "postmessage" => PostMessage(f),
        "getmypay" => GetMyPay(f),
        "getpayment" => GetPayment(f),
        "gethistoric" => GetHistoric(f),
        "getconfig" => J(Db.Config),
        "seterror" => Note("erro", 0, 0, 0, $"{S(f, "page")}.{S(f, "function")}: {S(f, "ex")}", null),
        "postrecoverypass" => PostRecoveryPass(f),
        _ => null,
    };

    /// <summary>What the tests read back: one collection as JSON, or null for an unknown name.</summary>
    public string State(string name) => name switch
    {
        "config" => J(Db.Config),
        "users" => J(Db.Users),
        "vehicles" => J(Db.Vehicles),
        "deliveries" => J(Db.Deliveries),
        "payments" => J(Db.Payments),
        "invoices" => J(Db.Invoices),
        "messages" => J(Db.Messages),
        "events" => J(Db.Events),
        "log" => J(Db.Log),
        "uploads" => J(Uploads.Select(u => new { Name = u.Key, Bytes = u.Value.Length })),
        _ => null,
    };

    #region Accounts

    string Login(IFormCollection f)
    {
        var u = Db.Users.Find(u => u.Tipo_usuario == 3 && u.Tipo_usuario == I(f, "tipo") && u.Desativado == 0
            && string.Equals(u.Email, S(f, "email").Trim(), NoCase) && string.Equals(u.Senha, S(f, "pass"), NoCase));
        return u == null ? "" : J(u);
    }

    string CreateAccount(IFormCollection f)
    {
        var u = Read<User>(S(f, "user"));
        if (u == null) return "";
        if (InUse(u.Email, u.Pf_cpf, 0) != null) return "1";
        return J(New(u, 0, f));
    }

    /// <summary>Without an id the part creates an unfinished account (Conta_status 4); with one it fills
    /// that account; Termo set finishes it, awaiting approval (Conta_status 0). "0" when refused.</summary>
    string CreateAccountParts(IFormCollection f)
    {
        var u = Read<User>(S(f, "user"));
        if (u == null) return "0";
        var stored = u.Id > 0 ? Db.Users.Find(x => x.Id == u.Id && x.Conta_status == 4) : null;
        if (u.Id > 0 && stored == null) return "0";
        var other = InUse(u.Email, u.Pf_cpf, u.Id);
        if (other != null)
        {
            // The same person going on with an unfinished account (same password) fills it.
            if (stored != null || other.Conta_status != 4 || other.Senha != Md5(u.Senha ?? "")) return "0";
            stored = other;
        }
        if (stored == null) return J(New(u, u.Termo == 1 ? 0 : 4, f));
        Merge(stored, u);
        if (u.Termo == 1) { stored.Termo = 1; stored.Conta_status = 0; }
        Photos(stored, f);
        return J(stored);
    }

    User New(User u, int status, IFormCollection f)
    {
        u.Id = Next(Db.Users.Select(x => x.Id));
        u.Senha = Md5(u.Senha ?? "");
        u.Tipo_usuario = 3;
        u.Conta_status = status;
        u.Data = DateTime.Now;
        Db.Users.Add(u);
        Photos(u, f);
        return u;
    }

    void Photos(User u, IFormCollection f)
    {
        if (Save(f, "pessoa", $"p-{u.Id}.jpg")) u.Url_img = $"p-{u.Id}.jpg";
        Save(f, "cnh", $"cnh-{u.Id}.jpg");
    }

    static readonly HashSet<string> Kept = new() { "Id", "Senha", "Tipo_usuario", "Conta_status", "Data", "Url_img", "Id_push", "Regiao", "Cobranca", "Termo", "Desativado" };

    /// <summary>Copies what the app sent over the stored account, leaving what only the backend sets;
    /// a password other than the stored hash is stored as its MD5.</summary>
    static void Merge(User stored, User sent)
    {
        foreach (var p in typeof(User).GetProperties().Where(p => !Kept.Contains(p.Name)))
        {
            var v = p.GetValue(sent);
            if (v is null || v is "" || (p.PropertyType.IsValueType && v.Equals(Activator.CreateInstance(p.PropertyType)))) continue;
            p.SetValue(stored, v);
        }
        if (!string.IsNullOrEmpty(sent.Senha) && !string.Equals(sent.Senha, stored.Senha, NoCase)) stored.Senha = Md5(sent.Senha);
    }

    User InUse(string email, string cpf, int except) => Db.Users.Find(x => x.Id != except && x.Tipo_usuario == 3
        && ((!string.IsNullOrWhiteSpace(email) && string.Equals(x.Email, email.Trim(), NoCase))
            || (Digits(cpf) != "" && Digits(x.Pf_cpf) == Digits(cpf))));

    string Verification(IFormCollection f)
    {
        var key = f.Keys.FirstOrDefault(k => k != "tipo");
        if (key == null) return "false";
        var inUse = key.Contains("mail", NoCase) ? InUse(S(f, key), null, 0) : InUse(null, S(f, key), 0);
        return inUse != null ? "true" : "false";
    }

    string PostUpUser(IFormCollection f)
    {
        var sent = Read<User>(S(f, "user"));
        var u = sent == null ? null : Db.Users.Find(x => x.Id == sent.Id);
        if (u == null) return "0";
        Merge(u, sent);
        return "1";
    }

    string PostUpImg(IFormCollection f)
    {
        var u = Db.Users.Find(x => x.Id == I(f, "user"));
        var type = Regex.Replace(S(f, "type"), "[^A-Za-z0-9_]", "");
        var name = $"{(type == "profile" ? "p" : type)}-{u?.Id}.jpg";
        if (u == null || !Save(f, "img", name)) return "0";
        if (type == "profile") u.Url_img = name;
        return "1";
    }

    string UpPushId(IFormCollection f)
    {
        var u = Db.Users.Find(x => x.Id == I(f, "id"));
        if (u == null) return "false";
        u.Id_push = S(f, "push");
        return "true";
    }

    string PostRecoveryPass(IFormCollection f)
    {
        var u = Db.Users.Find(x => x.Tipo_usuario == 3 && string.Equals(x.Email, S(f, "email").Trim(), NoCase));
        if (u == null) return "";
        Note("recuperacao", u.Id, 0, 0, u.Email, null);
        return "true";
    }

    #endregion

    #region Vehicles

    IEnumerable<Veiculo> Vehicles(int user) => Db.Vehicles.Where(v => v.Id_usuario == user && v.Desativado == 0);

    string GetCar(IFormCollection f)
    {
        var mine = Vehicles(I(f, "user"));
        var v = f.ContainsKey("id") ? mine.FirstOrDefault(x => x.Id == I(f, "id")) : mine.FirstOrDefault();
        return v == null ? "" : J(v);
    }

    string RegisterVehicle(IFormCollection f)
    {
        var v = Read<Veiculo>(S(f, "veiculo"));
        if (v == null || !Db.Users.Any(u => u.Id == v.Id_usuario)) return "";
        v.Id = Next(Db.Vehicles.Select(x => x.Id));
        v.Data = DateTime.Now;
        v.Desativado = 0;
        Db.Vehicles.Add(v);
        Save(f, "doc", $"v-{v.Id}.jpg");
        return J(v);
    }

    #endregion

    #region Deliveries

    Delivery Find(int id) => Db.Deliveries.Find(d => d.Id == id);

    string ClientName(int delivery) => Db.Users.Find(u => u.Id == Find(delivery)?.Id_cliente)?.Nome_visivel;

    /// <summary>The stops in order, back to the first on a round trip.</summary>
    static List<Address> Path(Delivery d) => d.Retorno == 1 && d.Addresses.Count > 0 ? d.Addresses.Append(d.Addresses[0]).ToList() : d.Addresses;

    /// <summary>The delivery as the app's DeliveryHome reads it: first stop inline, client, route.</summary>
    JsonObject Home(Delivery d)
    {
        var o = JsonSerializer.SerializeToNode(d, Db.Json).AsObject();
        o.Remove("Codigo");
        var a = d.Addresses.FirstOrDefault();
        var c = Db.Users.Find(u => u.Id == d.Id_cliente);
        o["Endereco"] = a?.Endereco;
        o["Numero"] = a?.Numero;
        o["Complemento"] = a?.Complemento;
        o["Bairro"] = a?.Bairro;
        o["Cidade"] = a?.Cidade;
        o["url_img"] = c?.Url_img;
        o["cliente_nome"] = c?.Nome_visivel;
        o["cliente_telefone"] = c?.Telefone;
        o["Route"] = Polyline(Path(d));
        return o;
    }

    /// <summary>Offers: waiting deliveries whose first stop is within DistTurno km, not refused by this
    /// courier, nearest first; with id, that delivery while it is still on offer.</summary>
    string GetNewDelivery(IFormCollection f)
    {
        if (f.ContainsKey("id")) return Find(I(f, "id")) is { Situacao: 0, Desativado: 0 } offer ? J(Home(offer)) : "";
        int user = I(f, "user");
        double lat = Dbl(S(f, "lat")), lng = Dbl(S(f, "lng"));
        var refused = Db.Events.Where(e => e.Tipo == "recusa" && e.Id_usuario == user).Select(e => e.Id_entrega).ToHashSet();
        return Many(Db.Deliveries.Where(d => d.Situacao == 0 && d.Desativado == 0 && d.Addresses.Count > 0 && !refused.Contains(d.Id))
            .Select(d => (d, km: Km(lat, lng, d.Addresses[0].Latitude, d.Addresses[0].Longitude)))
            .Where(x => x.km <= Db.Config.DistTurno).OrderBy(x => x.km).Select(x => Home(x.d)));
    }

    /// <summary>The first approved courier takes the offer; a later one gets an empty body. The courier
    /// who holds it gets it again (resuming it).</summary>
    string SetNewDeliveryman(IFormCollection f)
    {
        int user = I(f, "user");
        var d = Find(I(f, "delivery"));
        if (d == null || !Db.Users.Any(u => u.Id == user && u.Conta_status == 1)) return "";
        if (d.Situacao == 0)
        {
            d.Situacao = 1;
            d.Progresso = -100;
            d.Id_entregador = user;
            d.Id_veiculo = I(f, "vehicle");
            d.Id_period = $"{DateTime.Now:yyyyMMdd}-{user}";
            Note("aceite", user, d.Id, 1, "", S(f, "position"));
        }
        else if (d.Id_entregador != user || d.Situacao > 2) return "";
        return J(Home(d));
    }

    string SetPosition(IFormCollection f)
    {
        int user = I(f, "user");
        Db.Events.Add(new Evento { Tipo = "posicao", Id_usuario = user, Texto = $"veiculo {S(f, "vehicle")}", Latitude = Dbl(S(f, "lat")), Longitude = Dbl(S(f, "lng")), Data = DateTime.Now });
        var mine = Db.Events.Where(e => e.Tipo == "posicao" && e.Id_usuario == user).ToList();
        if (mine.Count > 100) Db.Events.Remove(mine[0]);
        return "";
    }

    /// <summary>2 and 6 store the progress, 3 completes (a round trip needs its code: -1) and books the
    /// payment, 5 cancels and books the fee, 7 records the incident and hands the delivery to the
    /// central. 1 when done, 0 for a delivery that is not this courier's.</summary>
    string SetStatus(IFormCollection f)
    {
        var sent = Read<Delivery>(S(f, "delivery"));
        var d = Find(sent?.Id ?? 0);
        int status = I(f, "status");
        if (d == null || d.Id_entregador == 0 || d.Id_entregador != sent.Id_entregador || d.Situacao is not (1 or 2)) return "0";
        int courier = d.Id_entregador;
        string text = $"ponto {S(f, "ponto")} {S(f, "alerta")}".Trim();
        switch (status)
        {
            case 2:
            case 6:
                d.Progresso = I(f, "progress");
                d.Situacao = d.Progresso > 0 ? 2 : 1;
                break;
            case 3:
                if (d.Retorno == 1 && !string.Equals(S(f, "code").Trim(), d.Codigo, NoCase))
                {
                    Note("codigo", courier, d.Id, status, $"código inválido: {S(f, "code")}", S(f, "position"));
                    return "-1";
                }
                d.Situacao = 3;
                if (f.ContainsKey("progress")) d.Progresso = I(f, "progress");
                Pay(courier, d, $"Entrega {d.Id}", d.Custo_repasse, 0);
                break;
            case 5:
                d.Situacao = 5;
                Pay(courier, d, $"Taxa de cancelamento da entrega {d.Id}", Math.Round(Db.Config.Taxa, 2), 1);
                break;
            case 7:
                d.Id_entregador = 0;
                d.Id_veiculo = 0;
                text = "incidente: " + text;
                break;
            default:
                return "0";
        }
        Note("status", courier, d.Id, status, text, S(f, "position"));
        return "1";
    }

    string Refuse(IFormCollection f)
    {
        var d = Find(I(f, "delivery"));
        if (d == null) return "0";
        Note("recusa", I(f, "user"), d.Id, d.Situacao, "", S(f, "localizacao"));
        return "1";
    }

    void Pay(int courier, Delivery d, string descricao, double valor, int tipo) => Db.Payments.Add(new Pagamento
    {
        Id = Next(Db.Payments.Select(p => p.Id)), Id_responsible = courier, Id_delivery = d.Id, Cliente_Nome = ClientName(d.Id),
        Descricao = descricao, Valor = valor, Tipo = tipo, Data = DateTime.Now,
    });

    #endregion

    #region Chat

    /// <summary>Delivery 0: the last message of each of the courier's conversations, newest first, named
    /// after the other side; else that delivery's messages from start on.</summary>
    string GetChatHistoric(IFormCollection f)
    {
        int me = I(f, "deliveryman"), delivery = I(f, "delivery");
        if (delivery != 0)
            return Many(Db.Messages.Where(m => m.Delivery_id == delivery).OrderBy(m => m.Data).Skip(I(f, "start")).Select(m => Chat(m, me, false)));
        var mine = Db.Messages.Where(m => m.User_id == me || m.For_id == me || Find(m.Delivery_id)?.Id_entregador == me);
        return Many(mine.GroupBy(m => m.Delivery_id).Select(g => Chat(g.OrderBy(m => m.Data).Last(), me, true)).OrderByDescending(m => m.Data));
    }

    Mensagem Chat(Mensagem m, int me, bool otherSide)
    {
        var d = Find(m.Delivery_id);
        var c = new Mensagem
        {
            Id = m.Id, Texto = m.Texto, Data = m.Data, Delivery_id = m.Delivery_id, User_id = m.User_id,
            For_id = m.For_id == 0 ? d?.Id_entregador ?? 0 : m.For_id, Url_img = m.Url_img, NomeUser = m.NomeUser,
            PedidoStatus = d?.Situacao ?? m.PedidoStatus, Desativado = m.Desativado,
        };
        if (otherSide)
        {
            var other = Db.Users.Find(u => u.Id == (m.User_id == me ? m.For_id : m.User_id)) ?? Db.Users.Find(u => u.Id == d?.Id_cliente);
            c.NomeUser = other?.Nome_visivel;
            c.Url_img = other?.Url_img;
        }
        return c;
    }

    string PostMessage(IFormCollection f)
    {
        var m = Read<Mensagem>(S(f, "mensagem"));
        if (m == null || Find(m.Delivery_id) == null || string.IsNullOrWhiteSpace(m.Texto)) return "false";
        m.Id = Next(Db.Messages.Select(x => x.Id));
        m.Data = DateTime.Now;
        Db.Messages.Add(m);
        return "true";
    }

    #endregion

    #region Payments

    /// <summary>Totals of the open period (since the courier's last invoice): the payments not yet
    /// invoiced, and the deliveries completed, refused and cancelled.</summary>
    string GetMyPay(IFormCollection f)
    {
        int user = I(f, "user");
        var start = Db.Invoices.Where(i => i.Id_responsible == user).Select(i => i.Data).DefaultIfEmpty(DateTime.MinValue).Max();
        var mine = Db.Deliveries.Where(d => d.Id_entregador == user && d.Data >= start).ToList();
        return J(new
        {
            Valor = Math.Round(Db.Payments.Where(p => p.Id_responsible == user && p.Fatura == null).Sum(Signed), 2),
            Realizadas = mine.Count(d => d.Situacao == 3),
            Recusadas = Db.Events.Count(e => e.Tipo == "recusa" && e.Id_usuario == user && e.Data >= start),
            Canceladas = mine.Count(d => d.Situacao == 5),
        });
    }

    static double Signed(Pagamento p) => p.Tipo == 0 ? p.Valor : -p.Valor;

    /// <summary>Fatura "null": the payments not yet invoiced; else that invoice's payments.</summary>
    string GetPayment(IFormCollection f)
    {
        var fatura = S(f, "fatura");
        return Many(Db.Payments.Where(p => p.Id_responsible == I(f, "user") && (fatura == "null" ? p.Fatura == null : p.Fatura == fatura)));
    }

    /// <summary>With mes/ano: the courier's deliveries of that month; else the courier's invoices.</summary>
    string GetHistoric(IFormCollection f)
    {
        int user = I(f, "user");
        if (f.ContainsKey("mes"))
            return Many(Db.Deliveries.Where(d => d.Id_entregador == user && d.Data.Month == I(f, "mes") && d.Data.Year == I(f, "ano"))
                .OrderByDescending(d => d.Data).Select(Home));
        var mine = Db.Invoices.Where(i => i.Id_responsible == user).ToList();
        foreach (var i in mine)
            i.Valor = Math.Round(Db.Payments.Where(p => p.Id_responsible == user && p.Fatura == i.Fatura).Sum(Signed), 2);
        return Many(mine);
    }

    #endregion

    #region Helpers

    string Note(string tipo, int user, int delivery, int status, string text, string location)
    {
        var e = new Evento { Tipo = tipo, Id_usuario = user, Id_entrega = delivery, Status = status, Texto = text, Data = DateTime.Now };
        try
        {
            if (!string.IsNullOrEmpty(location) && JsonNode.Parse(location) is JsonObject o)
            {
                e.Latitude = (double?)o["Latitude"] ?? 0;
                e.Longitude = (double?)o["Longitude"] ?? 0;
            }
        }
        catch (Exception) { }
        Db.Events.Add(e);
        return "";
    }

    bool Save(IFormCollection f, string field, string name)
    {
        var file = f.Files[field];
        if (file == null) return false;
        using var ms = new MemoryStream();
        file.CopyTo(ms);
        Uploads[name] = ms.ToArray();
        return true;
    }

    static T Read<T>(string json) where T : class
    {
        try { return JsonSerializer.Deserialize<T>(json, Db.Json); }
        catch (Exception) { return null; }
    }

    static string J(object o) => JsonSerializer.Serialize(o, Db.Json);

    /// <summary>A list, or an empty body when it is empty (the app reads that as Empy or null).</summary>
    static string Many<T>(IEnumerable<T> items)
    {
        var list = items.ToList();
        return list.Count == 0 ? "" : J(list);
    }

    static string S(IFormCollection f, string key) => f[key].ToString();
    static int I(IFormCollection f, string key) => int.TryParse(f[key], out var v) ? v : 0;
    static double Dbl(string s) => double.TryParse(s, NumberStyles.Float, Inv, out var v) ? v : 0;
    static int Next(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;
    static string Digits(string s) => Regex.Replace(s ?? "", "[^0-9]", "");
    public static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(s)));

    /// <summary>Great-circle distance in km.</summary>
    public static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
        double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }

    /// <summary>Google's encoded-polyline format: per point the zigzag deltas of lat and lng in 1e-5
    /// degrees, in 5-bit chunks (0x20 = more follows) plus 63.</summary>
    public static string Polyline(IEnumerable<Address> points)
    {
        var sb = new StringBuilder();
        long lastLat = 0, lastLng = 0;
        foreach (var p in points)
        {
            long lat = (long)Math.Round(p.Latitude * 1e5), lng = (long)Math.Round(p.Longitude * 1e5);
            Chunk(sb, lat - lastLat);
            Chunk(sb, lng - lastLng);
            (lastLat, lastLng) = (lat, lng);
        }
        return sb.ToString();
    }

    static void Chunk(StringBuilder sb, long v)
    {
        v = v < 0 ? ~(v << 1) : v << 1;
        for (; v >= 0x20; v >>= 5) sb.Append((char)((0x20 | (v & 0x1f)) + 63));
        sb.Append((char)(v + 63));
    }

    /// <summary>A short form of a field or an answer for the log line.</summary>
    public static string Short(string v)
    {
        try
        {
            if (v.StartsWith('[') && JsonNode.Parse(v) is JsonArray a) return $"[{a.Count}]";
            var keys = new[] { "id", "Id", "Email", "Situacao", "Progresso", "Placa", "descricao", "Latitude", "Longitude", "versao" };
            if (v.StartsWith('{') && JsonNode.Parse(v) is JsonObject o && keys.Any(k => o[k] != null))
                return "{" + string.Join(",", keys.Where(k => o[k] != null).Select(k => $"{k}:{o[k].ToJsonString(Db.Json)}")) + "}";
        }
        catch (Exception) { }
        return v.Length > 60 ? v[..57] + "..." : v;
    }

    #endregion
}
