/*
 * Holds login credentials and an Ok flag, which the constructor defaults to empty strings and
 * false.
 */
namespace DaldeVel.Models
{
    public class SimpleUser
    {
        public string Senha { get; set; }
        public string Email { get; set; }
        public bool Ok { get; set; }

        public SimpleUser(string Email = "", string Senha = "", bool Ok = false)
        {
            this.Email = Email;
            this.Senha = Senha;
            this.Ok = Ok;
        }
    }
}
