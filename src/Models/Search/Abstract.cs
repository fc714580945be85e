/*
 * Holds one abstract record as text fields plus a list of sub-entries, each giving a type, group,
 * block and a From-To span.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.Search
{
    public class Abstract
    {
        public long Id { get; set; }
        public string Book { get; set; }
        public string Page { get; set; }
        public string Municipal { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
        public string Sub { get; set; }
        public string Name { get; set; }
        public string Year { get; set; }
        public string LotSort { get; set; }
        /// <summary>
        /// Null until a caller assigns it; nothing here creates the list.
        /// </summary>
        public List<AbstractSub> Subs { get; set; }
    }

    public class AbstractSub
    {
        public string Type { get; set; }
        public string Group { get; set; }
        public string Block { get; set; }
        /// <summary>
        /// From and To are strings, so comparing them orders as text, e.g. "10" sorts before "2".
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
    }
}
