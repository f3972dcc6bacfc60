/*
 * Contract for models that report their database name and their own identifier.
 */
namespace Zentatec.Models
{
    public interface IDatabaseModel
    {
        string GetDatabaseName();
        string GetId();
    }
}
