/*
 * A vehicle registered to a user, with plate, model, year and color. Icon picks the image file to
 * show from Tipo.
 */
using DaldeVel.Controls;
using Newtonsoft.Json;
using System;

namespace DaldeVel.Models
{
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
        [JsonConverter(typeof(BoolConvert))]
        public bool Desativado { get; set; }
        [JsonIgnore]
        public string Icon
        {
            get
            {
                // Tipo 2 selects carro.png; every other value, including 0, falls back to
                // moto.png.
                var url = "moto.png";
                if (Tipo == 2)
                    url = "carro.png";
                return url;
            }
        }
    }
}
