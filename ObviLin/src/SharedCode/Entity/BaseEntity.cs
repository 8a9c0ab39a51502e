namespace SharedCode.Entity
{
    /// <summary>
    /// Common root of the entities that are filled from DataRows and stored as Json or in SQLite.
    /// </summary>
    public class BaseEntity
    {
    }
}
