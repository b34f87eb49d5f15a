/*
 * A chat message tied to a delivery. The JSON key "descricao" maps to Texto, and the sender is
 * compared with the signed-in user.
 */
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
    public class Mensagem
    {
        public int Id { get; set; }
        [JsonProperty(PropertyName = "descricao")]
        public string Texto { get; set; }
        public DateTime Data { get; set; }
        public string TimeDisplay
        {
            get
            {
                // Converts Data to local time and formats it with the current culture's default
                // pattern.
                return Data.ToLocalTime().ToString();
            }
        }
        public int Delivery_id { get; set; }
        public int User_id { get; set; }
        public int For_id { get; set; }
        public bool Local
        {
            get
            {
                // True when the message's User_id differs from the current user's ID, that is,
                // when someone else wrote it.
                return (User_id != Services.Helpers.CurrentUser.ID);
            }
        }
        public string Url_img { get; set; }
        public string NomeUser { get; set; }
        public int PedidoStatus { get; set; }
        [JsonConverter(typeof(Controls.BoolConvert))]
        public bool Desativado { get; set; }
    }
}
