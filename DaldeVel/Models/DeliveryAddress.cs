/*
 * One stop of a delivery, with postal fields, coordinates and its Posicao in the route. EnderecoF
 * joins the fields into a single display line. The Concluido and Selecionado flags live only in
 * memory, because they are excluded from JSON.
 */
using Newtonsoft.Json;

namespace DaldeVel.Models
{
    public class DeliveryAddress
    {
        public enum Acao
        {
            /// <summary>
            /// Later members count up from 0, so Aguardando is 1 and Concluido is 2.
            /// </summary>
            Pendente = 0,
            Aguardando,
            Concluido
        }
        [JsonProperty(PropertyName = "id")]
        public int ID { get; set; }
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
        [JsonIgnore]
        public string EnderecoF
        {
            get
            {
                // A null or empty Complemento is dropped together with its comma, so Endereco "Rua
                // A", Numero "10", Bairro "Centro" and Cidade "X" give "Rua A 10, Centro, X".
                string comp = string.IsNullOrEmpty(Complemento) ? "" : Complemento + ", ";
                return Endereco + " " + Numero + ", " + comp + Bairro + ", " + Cidade;
            }
        }
        [JsonIgnore]
        public bool Concluido { get; set; }
        [JsonIgnore]
        public bool Selecionado { get; set; }
    }
}
