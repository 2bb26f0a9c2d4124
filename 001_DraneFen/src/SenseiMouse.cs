/*
 * Declares a mouse class whose constructor and X2Close method have empty bodies.
 */
namespace DraneFen
{
    public class SenseiMouse
    {
        public SenseiMouse()
        {
        }

        public void X2Close()
        {
            
        }
    }
}
