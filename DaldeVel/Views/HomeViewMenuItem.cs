/*
 * Plain data holder for one menu entry: id, title and image string.
 */
namespace DaldeVel.Views
{
    public class HomeViewMenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }

        public string Img { get; set; }
    }
}
