/*
 * Holds one process-wide pair of shift-in and shift-out strings, created on first access to
 * Instance.
 */
namespace Zentatec
{
    public class ShiftTimeModel
    {
        private static ShiftTimeModel instance;
        private static readonly object padlock = new object();

        public string shiftIn { get; set; }
        public string shiftOut { get; set; }

        private ShiftTimeModel()
        {
        }

        public static ShiftTimeModel Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating one.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new ShiftTimeModel();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
