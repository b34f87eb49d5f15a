// Stand-in for the company backend's tables: the records the app's models (DaldeVel/Models)
// read, with the JSON names they read; flags are kept and sent as 0/1.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Server;

public class User
{
    public int Id { get; set; }
    public string Pj_fantasia { get; set; }
    [JsonPropertyName("pj_rasao_social")] public string Pj_razao_social { get; set; }
    public string Pj_cnpj { get; set; }
    public string Pj_ie { get; set; }
    public string Pj_representante { get; set; }
    public string Pf_nome { get; set; }
    public string Pf_cpf { get; set; }
    public string Pf_rg { get; set; }
    public string Pf_cnh { get; set; }
    public int Pf_estado_civil { get; set; }
    public DateTime Nascimento { get; set; }
    public string Banco { get; set; }
    public int Banco_agencia { get; set; }
    public int Banco_conta { get; set; }
    public int Banco_digito { get; set; }
    public int Banco_tipo { get; set; }
    [JsonPropertyName("cep")] public string Cep { get; set; }
    public string Endereco { get; set; }
    public string Numero { get; set; }
    public string Complemento { get; set; }
    public string Bairro { get; set; }
    public string Cidade { get; set; }
    public string Estado { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string Telefone { get; set; }
    public string Celular { get; set; }
    public string Email { get; set; }
    public string Senha { get; set; }
    public int Tipo_usuario { get; set; }
    public string Url_img { get; set; }
    public string Nome_visivel { get; set; }
    public string Id_push { get; set; }
    public int Conta_status { get; set; }
    public int Regiao { get; set; }
    public int Cobranca { get; set; }
    public DateTime Data { get; set; }
    [JsonConverter(typeof(Flag))] public int Termo { get; set; }
    [JsonConverter(typeof(Flag))] public int Desativado { get; set; }
}

public class Veiculo
{
    public int Id { get; set; }
    public int Id_usuario { get; set; }
    public int Tipo { get; set; }
    public string Placa { get; set; }
    public string Modelo { get; set; }
    public int Ano { get; set; }
    public string Cor { get; set; }
    public DateTime Data { get; set; }
    [JsonConverter(typeof(Flag))] public int Desativado { get; set; }
}

public class Address
{
    public int Id { get; set; }
    public int Id_entrega { get; set; }
    public int Posicao { get; set; }
    public string Cep { get; set; }
    public string Endereco { get; set; }
    public string Numero { get; set; }
    public string Complemento { get; set; }
    public string Bairro { get; set; }
    public string Cidade { get; set; }
    public string Estado { get; set; }
    public string Tarefa { get; set; }
    public string Responsavel { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public int Desativado { get; set; }
}

public class Delivery
{
    public int Id { get; set; }
    public int Id_cliente { get; set; }
    public int Id_entregador { get; set; }
    public int Id_veiculo { get; set; }
    public List<Address> Addresses { get; set; } = new();
    public double Custo { get; set; }
    public double Custo_repasse { get; set; }
    public int Tempo_entrega { get; set; }
    public float Km { get; set; }
    [JsonConverter(typeof(Flag))] public int Retorno { get; set; }
    public float Obj_altura { get; set; }
    public float Obj_largura { get; set; }
    public float Obj_profundidade { get; set; }
    public float Obj_peso { get; set; }
    public int Obj_tipo { get; set; }
    public int Situacao { get; set; }
    public int Progresso { get; set; }
    public string Obs { get; set; }
    public int Avaliacao { get; set; }
    public string Avaliacao_comentario { get; set; }
    [JsonPropertyName("id_period")] public string Id_period { get; set; }
    public DateTime Data { get; set; }
    [JsonConverter(typeof(Flag))] public int Desativado { get; set; }
    /// <summary>The store's code that completes a round trip; never sent to the app.</summary>
    public string Codigo { get; set; }
}

public class Pagamento
{
    public int Id { get; set; }
    public int Id_responsible { get; set; }
    public int Id_delivery { get; set; }
    public string Cliente_Nome { get; set; }
    /// <summary>Invoice code; null while not yet invoiced.</summary>
    public string Fatura { get; set; }
    public string Descricao { get; set; }
    public double Valor { get; set; }
    /// <summary>0 credits the courier, anything else debits.</summary>
    public int Tipo { get; set; }
    public DateTime Data { get; set; }
    [JsonConverter(typeof(Flag))] public int Desativado { get; set; }
}

/// <summary>An invoice (the app's Movimentacao); its Valor is summed from its payments when sent.</summary>
public class Movimentacao
{
    public int Id { get; set; }
    public int Id_responsible { get; set; }
    public int Id_delivery { get; set; }
    public string Fatura { get; set; }
    public string Descricao { get; set; }
    public string DescricaoLonga { get; set; }
    public double Valor { get; set; }
    public int Tipo { get; set; }
    public DateTime Data { get; set; }
}

public class Mensagem
{
    public int Id { get; set; }
    [JsonPropertyName("descricao")] public string Texto { get; set; }
    public DateTime Data { get; set; }
    public int Delivery_id { get; set; }
    public int User_id { get; set; }
    public int For_id { get; set; }
    public string Url_img { get; set; }
    public string NomeUser { get; set; }
    public int PedidoStatus { get; set; }
    [JsonConverter(typeof(Flag))] public int Desativado { get; set; }
}

public class Config
{
    public int DistanciaMax { get; set; }
    public int VersaoUltima { get; set; }
    public int VersaoUltimaIOS { get; set; }
    public int DistTurno { get; set; }
    public int MaxTurno { get; set; }
    public float Taxa { get; set; }
}

/// <summary>
/// The stub's CEP record carries only these six fields, while ViaCEP's JSON answer also has others
/// such as ibge, gia, ddd and siafi, so code reading those fields finds nothing here.
/// </summary>
public class Cep
{
    [JsonPropertyName("cep")] public string Codigo { get; set; }
    [JsonPropertyName("logradouro")] public string Logradouro { get; set; }
    [JsonPropertyName("complemento")] public string Complemento { get; set; }
    [JsonPropertyName("bairro")] public string Bairro { get; set; }
    [JsonPropertyName("localidade")] public string Localidade { get; set; }
    [JsonPropertyName("uf")] public string Uf { get; set; }
}

/// <summary>A record the backend keeps of an event: refusal, position, status change, error, recovery request.</summary>
public class Evento
{
    public string Tipo { get; set; }
    public int Id_usuario { get; set; }
    public int Id_entrega { get; set; }
    public int Status { get; set; }
    public string Texto { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public DateTime Data { get; set; }
}

/// <summary>Everything the backend holds; the seed file has this shape.</summary>
public class Db
{
    public Config Config { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Veiculo> Vehicles { get; set; } = new();
    public List<Delivery> Deliveries { get; set; } = new();
    public List<Pagamento> Payments { get; set; } = new();
    public List<Movimentacao> Invoices { get; set; } = new();
    public List<Mensagem> Messages { get; set; } = new();
    public List<Cep> Ceps { get; set; } = new();
    public List<Evento> Events { get; set; } = new();
    public List<string> Log { get; set; } = new();

    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}

/// <summary>A flag sent as 0/1; reads 0/1, true/false or their text.</summary>
public class Flag : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => r.TokenType switch
    {
        JsonTokenType.True => 1,
        JsonTokenType.Number => r.GetInt32() != 0 ? 1 : 0,
        JsonTokenType.String => r.GetString() is "1" or "true" or "True" ? 1 : 0,
        _ => 0,
    };

    public override void Write(Utf8JsonWriter w, int v, JsonSerializerOptions o) => w.WriteNumberValue(v);
}
