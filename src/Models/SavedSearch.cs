/*
 * Describes one saved search: its title, description, creation time and the SearchFilter it holds.
 */
using Landmark.Domain.MainModule.Entities;
using System;

namespace LandmarkWeb.Models
{
    public class SavedSearch
    {
        public string Title { get; set; }
        public SearchFilter SearchFilter { get; set; }
        public DateTime DateCreated { get; set; }
        public string Description { get; set; }
    }
}
