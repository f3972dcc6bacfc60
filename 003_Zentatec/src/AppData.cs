namespace Zentatec
{
    /// <summary>
    /// A stored state value: the state's name and its JSON text.
    /// </summary>
    public class AppData
    {
        public string Name { get; private set; }
        public string Data { get; private set; }

        public AppData(string name, string data)
        {
            Name = name;
            Data = data;
        }
    }
}
