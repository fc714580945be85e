// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System.Collections.Generic;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// Reads and writes of one entity type.
    /// </summary>
    public interface ILandmarkPresentationGlobalServices<T> where T : class, IObjectWithChangeTracker
    {
        T GetById(long id);

        List<T> GetAllEntities();

        void ChangeEntity(T entity);

        /// <summary>
        /// Stores a new entity; an Id of 0 is replaced by the next free one.
        /// </summary>
        void AddEntity(T entity);

        void DeleteEntity(T entity);
    }
}
