namespace SolvaVex.Infrastructure.Settings
{
    public class SettingsStorePropertyChanged
    {
        public SettingsStorePropertyChanged(string collection, string key)
        {
            Collection = collection;
            Key = key;
        }

        public string Collection { get; }
        public string Key { get; }
    }
}
