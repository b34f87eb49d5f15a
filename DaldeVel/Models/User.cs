/*
 * Account record for a user as exchanged in JSON. It combines fields prefixed Pj_ and Pf_ with
 * bank details, address, contact, login, push ID and account status. Properties without
 * JsonProperty are matched to JSON keys by name. Explicit names matter where the key differs, as
 * pj_rasao_social does. Termo and Desativado are read through BoolConvert.
 */
using DaldeVel.Controls;
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
    public class User
    {
        [JsonProperty(PropertyName="id")]
        public int ID { get; set; }
        public string Pj_fantasia { get; set; }

        /// <summary>
        /// The JSON key is spelled differently from the property, so renaming either side breaks
        /// the mapping.
        /// </summary>
        [JsonProperty(PropertyName = "pj_rasao_social")]
        public string Pj_razao_social { get; set; }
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
        /// <summary>
        /// Agency, account and check digit are ints, so parsed values lose leading zeros; "0012"
        /// becomes 12.
        /// </summary>
        public int Banco_agencia { get; set; }
        public int Banco_conta { get; set; }
        public int Banco_digito { get; set; }
        public int Banco_tipo { get; set; }
        [JsonProperty(PropertyName = "cep")]
        public string CEP { get; set; }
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
        [JsonConverter(typeof(BoolConvert))]
        public bool Termo { get; set; }
        [JsonConverter(typeof(BoolConvert))]
        public bool Desativado { get; set; }
    }
}
