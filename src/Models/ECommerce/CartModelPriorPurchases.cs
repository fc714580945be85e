/*
 * Caches one user's prior-purchase buttons with a sliding expiry. Construction and each
 * ExtendExpireTime call set the expiry 25 minutes ahead, and HasExpired reports whether it has
 * passed.
 */
using System;
using System.Collections.Generic;

namespace LandmarkWeb.Models.ECommerce
{
    public class CartModelPriorPurchases
    {

        public CartModelPriorPurchases(List<cartButtonState> priorPurchases)
        {
            this.priorPurchases = priorPurchases;
            this.ExtendExpireTime();
        }

        public void ExtendExpireTime()
        {
            this.expireTime = DateTime.Now.AddMinutes(5 * 5);    // 25 minutes
        }

        public bool HasExpired()
        {
            bool hasExpired = false;
            // At exactly the expiry moment the entry does not yet count as expired.
            if (DateTime.Compare(this.expireTime, DateTime.Now) < 0)
            {
                hasExpired = true;
            }
            return hasExpired;
        }

        public List<cartButtonState> priorPurchases;
        public DateTime expireTime;
    }
}
