/*
 * Holds a user record with only its id and name.
 */
namespace Alvovio.Diag.Framework.Sfdc {
    public class User 
	{
        public string Id { get; set; }
		public string Name { get; set; }
    }
}
