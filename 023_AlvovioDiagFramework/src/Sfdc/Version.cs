/*
 * Holds a version's id and name, as listed by ProductService.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc {
    public class Version 
	{
        public string Id { get; set; }
		public string Name { get; set; }
    }
}
