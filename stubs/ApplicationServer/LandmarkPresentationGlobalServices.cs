// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System.Collections.Generic;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.ServiceAgents
{
    internal sealed class LandmarkPresentationGlobalServices<T> : ILandmarkPresentationGlobalServices<T> where T : class, IObjectWithChangeTracker
    {
        public T GetById(long id)
        {
            return DataStore.Instance.GetById<T>(id);
        }

        public List<T> GetAllEntities()
        {
            return DataStore.Instance.GetAll<T>();
        }

        public void ChangeEntity(T entity)
        {
            DataStore.Instance.Save(entity);
        }

        public void AddEntity(T entity)
        {
            DataStore.Instance.Add(entity);
        }

        public void DeleteEntity(T entity)
        {
            DataStore.Instance.Delete(entity);
        }
    }
}
