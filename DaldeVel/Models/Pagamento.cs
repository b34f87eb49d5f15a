/*
 * A payment or charge entry with derived display values. Is_Entrega marks entries that carry a
 * customer name, and ValorF gives the amount a sign based on Tipo.
 */
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
    public class Pagamento
    {
        public int Id { get; set; }
        public int Id_responsible { get; set; }
        public string Cliente_Nome { get; set; }
        [JsonIgnore]
        public bool Is_Entrega
        {
            get
            {
                return !string.IsNullOrEmpty(Cliente_Nome);
            }
        }
        public int Id_delivery { get; set; }
        public string Fatura { get; set; }
        public string Descricao { get; set; }
        public double Valor { get; set; }
        [JsonIgnore]
        public double ValorF
        {
            get
            {
                // Only Tipo 0 keeps Valor positive; any other type negates it, so Tipo 1 with
                // Valor 30 gives -30.
                if (Tipo == 0)
                    return Valor;
                else
                    return -(Valor);
            }
        }
        public int Tipo { get; set; }
        [JsonIgnore]
        public string TipoF { get; set; }
        public DateTime Data { get; set; }
        [JsonIgnore]
        public string Relatorio
        {
            get
            {
                // Hour and Minute are not zero-padded, while the day always has two digits.
                return string.Format("Realizado às {0}:{1} no dia {2}/{3}/{4}", Data.Hour, Data.Minute, Data.ToString("dd"), char.ToUpper(Data.ToString("MMMM")[0]) + Data.ToString("MMMM").Substring(1), Data.Year);
            }
        }
        [JsonConverter(typeof(Controls.BoolConvert))]
        public bool Desativado { get; set; }
    }
}
