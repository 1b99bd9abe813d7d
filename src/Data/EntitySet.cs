using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.EmailNote.Data;

/// <summary>
/// An <see cref="IEntitySet{T}"/> over a DbSet; its queries run on the DbSet's provider, so EF Core's async operators work on it
/// </summary>
/// <typeparam name="T">The interface of the entities</typeparam>
/// <typeparam name="TEntity">The concrete entity type</typeparam>
public class EntitySet<T, TEntity> : IEntitySet<T> where TEntity : class, T, new()
{
    private readonly DbSet<TEntity> _set;

    public EntitySet(DbSet<TEntity> set)
    {
        _set = set ?? throw new ArgumentNullException(nameof(set));
    }

    /// <summary>
    /// The set reports the interface type, while its Expression and Provider are the DbSet's, so
    /// queries still run in the database.
    /// </summary>
    public Type ElementType => typeof(T);
    public Expression Expression => ((IQueryable)_set).Expression;
    public IQueryProvider Provider => ((IQueryable)_set).Provider;

    public T New() => new TEntity();
    /// <summary>
    /// The cast throws InvalidCastException for a T that is not a TEntity. Use New() to get the
    /// right type.
    /// </summary>
    public void Add(T entity) => _set.Add((TEntity)entity!);
    public void Remove(T entity) => _set.Remove((TEntity)entity!);

    /// <summary>
    /// IEnumerator&lt;TEntity&gt; converts to IEnumerator&lt;T&gt; by covariance, because TEntity
    /// is a class implementing T. Enumerating queries the whole table.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<TEntity>)_set).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
