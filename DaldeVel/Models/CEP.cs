namespace DaldeVel.Models
{
    /// <summary>
    /// Address found for a postal code by the CEP look-up; names mirror its JSON fields.
    /// </summary>
    public class CEP
    {
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public string Localidade { get; set; }
        public string Uf { get; set; }
    }
}
