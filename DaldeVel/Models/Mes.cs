/*
 * Pairs a display name with an integer value, set directly or through the two-argument
 * constructor.
 */
namespace DaldeVel.Models
{
    public class Mes
    {
        public string Nome { get; set; }
        public int Valor { get; set; }
        
        public Mes()
        {
        }

        public Mes(string nome, int valor)
        {
            this.Nome = nome;
            this.Valor = valor;
        }
    }
}
