/*
 * Validates that a value, converted to DateTime, is not later than the current local time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LandmarkWeb.Common
{
    public class DateAttributeNotFutureDate : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            // Null converts to DateTime.MinValue and therefore passes.
            DateTime adate = Convert.ToDateTime(value);
            DateTime now = DateTime.Now;
            return (adate <= now);
        }
    }
}
