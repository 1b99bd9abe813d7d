using System.Linq;

namespace Talrenia.EmailNote.Data;

/// <summary>
/// A table seen through the interface of its entities
/// </summary>
/// <typeparam name="T">The interface of the entities</typeparam>
public interface IEntitySet<T> : IQueryable<T>
{
    /// <summary>
    /// Creates an entity of the table's concrete type, not yet added
    /// </summary>
    T New();
    /// <summary>
    /// Expects an entity from New(). Any other implementation of T fails the cast in EntitySet.
    /// </summary>
    void Add(T entity);
    void Remove(T entity);
}
