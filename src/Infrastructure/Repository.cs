/*
 * Queries go straight to the database through the set. Add, Update and Delete only change the
 * tracking state of the shared context, and no row is written until the context saves.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using ReportingApp.Application.Interfaces;

namespace ReportingApp.Infrastructure;

/// <summary>
/// Reads and tracks one entity set; changes are written by IUnitOfWork.SaveChangesAsync.
/// </summary>
public class Repository<T> : IRepository<T> where T : class
{
    /// <summary>
    /// This set belongs to the context passed in, so it shares that context's tracker with every
    /// other repository built on it.
    /// </summary>
    private readonly DbSet<T> _set;

    public Repository(ReportingDbContext context)
    {
        _set = context.Set<T>();
    }

    /// <summary>
    /// FindAsync returns an already tracked instance without a query; otherwise it looks up the
    /// primary key, and the result is null if no row matches.
    /// </summary>
    public async Task<T?> GetByIdAsync(int id) => await _set.FindAsync(id);

    public async Task<IEnumerable<T>> GetAllAsync() => await _set.ToListAsync();

    /// <summary>
    /// The expression is translated to SQL, so the filter runs in the database and only the
    /// matching rows are loaded.
    /// </summary>
    public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate) =>
        await _set.Where(predicate).ToListAsync();

    public async Task<T> AddAsync(T entity)
    {
        // The entity is returned as the same instance. Its database-generated Id is set only after
        // SaveChangesAsync.
        await _set.AddAsync(entity);
        return entity;
    }

    public Task UpdateAsync(T entity)
    {
        // Marks the entity and all its properties as modified, so the next save writes every
        // column.
        _set.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(T entity)
    {
        // Marks the row for deletion; it is removed at the next save.
        _set.Remove(entity);
        return Task.CompletedTask;
    }
}
