/*
 * Declares a single call returning the fees as a list.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.FeeManagementService
{
    public interface IFeeManagementService
    {
        List<Fee> GetAllFees();
    }
}
