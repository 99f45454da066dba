namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// This interface and all related interfaces prescribe XRef Classes that have a method to check for
    /// missing rows in the XRef table, store them in the DB, and then return the added XRef's
    /// Besides the method to perform the action, it also has a Dir and File "Id" property.
    /// </summary>
    public interface IGetMissingDirXRef<T> : IGetMissingXRef<T> where T : TableRow
    {
        /// <summary>
        /// Search the XRefClass for Missing XrefRows, INSERT them into the DB and return the ones added.
        /// Assume the appropriate "Id" was set.
        /// </summary>
        System.Collections.Generic.ICollection<T> LookupMissingDirXRefList(Db db);

        /// <summary>
        /// The class's DirId property
        /// </summary>
        long DirId { get;}
    }


    /// <summary>
    /// This interface and all related interfaces prescribe XRef Classes that have a method to check for
    /// missing rows in the XRef table, store them in the DB, and then return the added XRef's
    /// Besides the method to perform the action, it also has a Dir and File "Id" property.
    /// </summary>
    public interface IGetMissingFileXRef<T> : IGetMissingXRef<T> where T : TableRow
    {
        /// <summary>
        /// Search the XRefClass for Missing XrefRows, 
        /// INSERT them into the DB and return the ones added.
        /// Assume the appropriate "Id" was set.
        /// </summary>
        System.Collections.Generic.ICollection<T> LookupMissingFileXRefList(Db db);

        /// <summary>
        /// The class's FileId property
        /// </summary>
        long FileId { get;}
    }
}
