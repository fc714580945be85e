/*
 * Exposes static get, list, change, add and delete calls for one entity type. Each call fetches a
 * shared instance from the ASP.NET runtime cache and forwards to the service proxy that
 * ProxyLocator supplies for TEntity. The instance holds no state of its own, so it only serves as
 * the object the calls go through.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using FENRIZA.Domain.Core.Entities;

namespace LandmarkWeb
{
    public class Main<TEntity> where  TEntity:class, IObjectWithChangeTracker
    {
         /// <summary>
         /// The constructor is private, so instances come only from Instance().
         /// </summary>
         private Main()
        {}

        public ILandmarkPresentationGlobalServices<TEntity> Service
        {
            // The proxy is looked up again on every access rather than stored in the instance.
            get { return ProxyLocator<TEntity>.Service(); }
        }
         
        public static TEntity GetById(long Id)
        {
            return Instance().Service.GetById(Id);
        }

        public static List<TEntity> GetAll()
        {
            return Instance().Service.GetAllEntities();
        }

        public static void Change(TEntity entity)
        {
            Instance().Service.ChangeEntity(entity);
        }

        public static void Add(TEntity entity)
        {
            Instance().Service.AddEntity(entity);
        }

        public static void Delete(TEntity entity)
        {
            Instance().Service.DeleteEntity(entity);
        }

        public static Main<TEntity> Instance()
        {
            // The same cache key is used for every TEntity. When the cached object belongs to
            // another entity type, the cast yields null and a new instance replaces it.
            Main<TEntity> instance = HttpRuntime.Cache["Current.MainGenericInstance"] as Main<TEntity>;
            if (instance == null)
                HttpRuntime.Cache["Current.MainGenericInstance"] = instance = new Main<TEntity>();
            return instance;
        }
    }
}
