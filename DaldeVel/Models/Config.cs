/*
 * Plain settings object with distance, version, shift and rate values; it holds no logic of its
 * own.
 */
namespace DaldeVel.Models
{
    public class Config
    {
        public int DistanciaMax { get; set; }
        public int VersaoUltima { get; set; }
        public int VersaoUltimaIOS { get; set; }
        public int DistTurno { get; set; }
        public int MaxTurno { get; set; }
        public float Taxa { get; set; }
        
        public Config()
        {
        }
    }
}
