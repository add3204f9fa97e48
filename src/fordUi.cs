/*
 * Declares a class whose constructor and static Create method are empty.
 */
namespace ford
{
    public class fordUi
    {
        public static void Create()
        {
        }

        public fordUi()
        {
        }
    }
}
