namespace FENRIZA.Domain.Core.Entities
{
    /// <summary>
    /// Marks an entity that the application server keeps and tracks; Main&lt;TEntity&gt; takes only such types.
    /// </summary>
    public interface IObjectWithChangeTracker
    {
    }
}
