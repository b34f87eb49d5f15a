/*
 * SQLite table row for local settings, holding the active vehicle ID and an AbrirTela flag.
 */
using SQLite;

namespace DaldeVel.Models
{
    public class ConfigLocal
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        
        public int IDVeiculoAtivo { get; set; }
        public bool AbrirTela { get; set; }

        public ConfigLocal()
        {
        }
    }
}
