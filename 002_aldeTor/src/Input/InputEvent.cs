/*
 * Holds one pending press or release for a digital input and applies it once: Do calls Press or
 * Release according to type, then drops the reference so any later call does nothing.
 */
namespace aldeTor.Input
{
    public class InputEvent
    {
        public InputEventType type;
        public Digital digital;
        
        public void Do()
        {
            if (digital != null)
            {
                if (type == InputEventType.Press)
                {
                    this.digital.Press();
                }
                else if (type == InputEventType.Release)
                {
                    this.digital.Release();
                }
                digital = null;
            }
        }
    }
}
