/*
 * Represents a delivery order as exchanged in JSON, with its list of DeliveryAddress stops, costs,
 * package dimensions and status codes. Computed properties, all excluded from JSON, turn the date,
 * status code and return flag into display text. When Retorno is set, the route ends back at the
 * first address. GetAddressCount therefore counts one extra stop, and GetAddress maps any index
 * past the list's end to index 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeVel.Models
{
    public class Delivery
    {
        [JsonProperty(PropertyName = "id")]
        public int ID { get; set; }
        public int Id_cliente { get; set; }
        public int Id_entregador { get; set; }
        public int Id_veiculo { get; set; }
        public List<DeliveryAddress> Addresses { get; set; }
        public double Custo { get; set; }
        public double Custo_repasse { get; set; }
        public int Tempo_entrega { get; set; }
        public float Km { get; set; }
        [JsonConverter(typeof(Controls.BoolConvert))]
        public bool Retorno { get; set; }
        public float Obj_altura { get; set; }
        public float Obj_largura { get; set; }
        public float Obj_profundidade{ get; set; }
        public float Obj_peso { get; set; }
        public int Obj_tipo { get; set; }
        public int Situacao { get; set; }
        public int Progresso { get; set; }
        public string Obs { get; set; }
        public int Avaliacao { get; set; }
        public string Avaliacao_comentario { get; set; }
        public string Route { get; set; }
        [JsonProperty(PropertyName = "id_period")]
        public string ID_Period { get; set; }
        public DateTime Data { get; set; }
        [JsonConverter(typeof(Controls.BoolConvert))]
        public bool Desativado { get; set; }
        [JsonIgnore]
        public string Mes
        {
            get
            {
                // Upper-cases only the first letter of the current culture's month name and
                // follows it with the year.
                return string.Format("{0} {1}", char.ToUpper(Data.ToString("MMMM")[0]) + Data.ToString("MMMM").Substring(1), Data.Year);
            }
        }
        [JsonIgnore]
        public string Relatorio
        {
            get
            {
                // Hour and Minute are not zero-padded, so 9 hours 5 minutes prints as "9:5", while
                // the day uses "dd" and always has two digits.
                return string.Format("Pedido realizado às {0}:{1} em {2}/{3}/{4}", Data.Hour, Data.Minute, Data.ToString("dd"), char.ToUpper(Data.ToString("MMMM")[0]) + Data.ToString("MMMM").Substring(1), Data.Year);
            }
        }
        [JsonIgnore]
        public int GetAddressCount
        {
            get
            {
                // With three addresses and Retorno true, the count is 4; with a null list and
                // Retorno true, it is 1.
                int count = 0;
                if (Addresses != null)
                    count = Addresses.Count;

                if (Retorno)
                    count++;
                return count;
            }
        }
        [JsonIgnore]
        public string SituacaoC
        {
            get
            {
                // Codes outside 0 to 6 yield an empty string.
                switch (Situacao)
                {
                    case 0:
                        return "BUSCANDO ENTREGADORES";
                    case 1:
                        return "A CAMINHO";
                    case 2:
                        return "EM TRÂNSITO";
                    case 3:
                        return "CONCLUIDO";
                    case 4:
                        return "CANCELADO";
                    case 5:
                        return "CANCELADO PELO ENTREGADOR";
                    case 6:
                        return "CANCELADO PELA CENTRAL";
                    default:
                        return "";
                }
            }
        }
        [JsonIgnore]
        public string RetornoTexto
        {
            get
            {
                if (Retorno)
                    return "Ida e Volta";
                else
                    return "Somente Ida";
                
            }
        }

        public DeliveryAddress GetAddress(int point)
        {
            // Only with Retorno set does an out-of-range index wrap to the first stop; with 3
            // addresses, point 3 or higher returns Addresses[0], while without Retorno the same
            // index throws.
            if (Retorno && (point >= Addresses.Count))
                point = 0;
            return Addresses[point];
        }

        public string GetAddressInfo(int point)
        {
            string address = "";
            // Any exception from the lookup, such as an out-of-range index or a null list, leaves
            // the result as an empty string.
            try
            {
                address = GetAddress(point).EnderecoF;
            }
            catch (Exception)
            {
                
            }
            return address;
        }

        public Delivery()
        {
            // A new instance starts with an empty list rather than null.
            Addresses = new List<DeliveryAddress>();
        }
    }
}
