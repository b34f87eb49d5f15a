/*
 * A financial entry linked to a responsible ID and a delivery, with amount, type and date. Mes
 * renders its month and year for display.
 */
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
    public class Movimentacao
    {
        public int Id { get; set; }
        public int Id_responsible { get; set; }
        public int Id_delivery { get; set; }
        private string fatura;
        public string Fatura
        {
            get
            {
                // A null or empty stored value reads back as "Não faturado", so the getter never
                // returns empty text, and a serializer reading this property writes that text too.
                if (!string.IsNullOrEmpty(fatura))
                    return fatura;
                else
                    return "Não faturado";
            }
            set
            {
                fatura = value;
            }
        }
        public string Descricao { get; set; }
        public string DescricaoLonga { get; set; }
        public double Valor { get; set; }
        public int Tipo { get; set; }
        public DateTime Data { get; set; }
        [JsonIgnore]
        public string Mes
        {
            get
            {
                return string.Format("{0} {1}", char.ToUpper(Data.ToString("MMMM")[0]) + Data.ToString("MMMM").Substring(1), Data.Year);
            }
        }
    }
}
