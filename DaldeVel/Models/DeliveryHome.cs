/*
 * Extends Delivery with the first address's fields, customer name, phone and image, plus an
 * in-memory Ativa flag that selects display colors. The formatted properties turn stored values
 * into text for showing a delivery in a list.
 */
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
    public class DeliveryHome : Delivery
    {
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        /// <summary>
        /// Unlike EnderecoF, this leaves out Complemento. It has no JsonIgnore, so it is also
        /// written when the object is serialized.
        /// </summary>
        public string FirstAddress
        {
            get
            {
                return Endereco + " " + Numero + ", " + Bairro + ", " + Cidade;
            }
        }
        [JsonIgnore]
        public string DeliveryTime
        {
            get
            {
                // Tempo_entrega is read as seconds and truncated to whole minutes, so 150 becomes
                // "2 Minutos".
                return string.Format("{0} Minutos", (int)TimeSpan.FromSeconds(Tempo_entrega).TotalMinutes);
            }
        }
        [JsonIgnore]
        public string BoyPrice
        {
            get
            {
                // Always shows two decimal places, so 12.5 prints as "R$ 12.50"; the decimal
                // separator follows the current culture.
                return "R$ " + string.Format("{0:0.00}", Custo_repasse);
            }
        }
        [JsonProperty(PropertyName = "url_img")]
        public string Url_Img { get; set; }
        [JsonProperty(PropertyName="cliente_nome")]
        public string Cliente_Nome { get; set; }
        [JsonProperty(PropertyName = "cliente_telefone")]
        public string Cliente_Telefone { get; set; }
        public string TipoPacote
        {
            get
            {
                string tipo = "";
                // Obj_tipo values outside 0 to 3 return an empty string; this property is not
                // JsonIgnore-marked, so it is serialized too.
                switch (Obj_tipo)
                {
                    case 0:
                        tipo = "Alimentação";
                        break;
                    case 1:
                        tipo = "Peças, caixas...";
                        break;
                    case 2:
                        tipo = "Documentos";
                        break;
                    case 3:
                        tipo = "Outros";
                        break;
                }
                return tipo;
            }
        }
        [JsonIgnore]
        public bool Ativa { get; set; }
        [JsonIgnore]
        public Xamarin.Forms.Color BGColor
        {
            get
            {
                // Active items get a semi-transparent green background, which TextColor pairs with
                // white text; inactive ones get translucent white with black text.
                if (Ativa)
                {
                    return Xamarin.Forms.Color.FromRgba(13, 127, 79, 200);
                }
                else
                {
                    return Xamarin.Forms.Color.FromRgba(255, 255, 255, 170);
                }
            }
        }
        [JsonIgnore]
        public Xamarin.Forms.Color TextColor
        {
            get
            {
                if (Ativa)
                {
                    return Xamarin.Forms.Color.White;
                }
                else
                {
                    return Xamarin.Forms.Color.Black;
                }
            }
        }
    }
}
