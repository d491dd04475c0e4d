using System.IO;
using Newtonsoft.Json;
using QuaroTia.Lib.Utils;

namespace QuaroTia.Lib.Settings;

/// <summary>
/// A JSON file in the app's data folder; Store is read on first use and written by SynchronizeStore.
/// </summary>
public abstract class AbstractSettings<T> where T : class, new()
{
    private readonly string _fileName;
    private T? _store;

    protected AbstractSettings(string fileName)
    {
        _fileName = fileName;
    }

    protected virtual T Default => new();

    private string FilePath => Path.Combine(Folders.AppData, _fileName);

    public T Store => _store ??= Load();

    public void SynchronizeStore()
    {
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(Store, Formatting.Indented));
    }

    private T Load()
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath)) ?? Default;
        }
        catch (Exception)
        {
            return Default;
        }
    }
}
