/*
 * Totals of amount collected and counts of deliveries done, refused and cancelled; plain data with
 * no logic.
 */
namespace DaldeVel.Models
{
    public class HistConf
    {
        /// <summary>
        /// Valor Arrecadado
        /// </summary>
        public double Valor { get; set; }
        public int Realizadas { get; set; }
        public int Recusadas { get; set; }
        public int Canceladas { get; set; }

        public HistConf()
        {
        }
    }
}
