using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeVel.Models
{
    /// <summary>
    /// Months and years offered by the history pickers.
    /// </summary>
    public static class Calendario
    {
        public static readonly List<Mes> Meses = new List<Mes>
        {
            new Mes("Janeiro", 1), new Mes("Fevereiro", 2), new Mes("Março", 3),
            new Mes("Abril", 4), new Mes("Maio", 5), new Mes("Junho", 6),
            new Mes("Julho", 7), new Mes("Agosto", 8), new Mes("Setembro", 9),
            new Mes("Outubro", 10), new Mes("Novembro", 11), new Mes("Dezembro", 12)
        };

        /// <summary>
        /// The last five years, up to the current one.
        /// </summary>
        public static readonly List<int> Anos = Enumerable.Range(DateTime.Now.Year - 4, 5).ToList();
    }
}
