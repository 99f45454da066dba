/*
 * Registers a fixed set of stored views in the database opened through App.Current.Sdb, with every
 * write made between one TransactionBegin and one TransactionEnd. The constructor first writes
 * ScView entries that pair a data source name with a display path. It then calls four private
 * helpers, and each builds an Sql query over a command or view table, wraps it in an ScGridView
 * under the Alvovio Help path and writes it with the same Db. Building an instance does all the
 * work, and the class keeps no state.
 */
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag
{
	public class SdbViews
	{
		
		public SdbViews()
		{	
			// The Db is disposed when this block exits, after TransactionEnd if no write throws.
			using( Db sdb = App.Current.Sdb.OpenDb() )
			{	
				Sql.TransactionBegin(sdb);
					
				//***********************************************************
				// Create the custom views that are not attached to XML definitions
				//***********************************************************
				ObjectName hlp = new ObjectName(this);
				
				// Escaped strings double each backslash, while the paths on the verbatim strings
				// further down use single backslashes and no leading one.
				ScView collectedFiles = new ScView("SdvData.CollectedFiles", hlp, "\\\\\\CollectedFiles_LT\\All_LT");
				collectedFiles.Write( sdb );

				ScView examinedFiles = new ScView( "SdvData.FileExp", hlp, "\\FileExplorer_LT");
				examinedFiles.Write( sdb );
				
				// The same SdvData.FileExp source is written under a second path so it is listed
				// in both places.
				ScView allExaminedFiles = new ScView( "SdvData.FileExp", hlp, "\\FileExplorer_LT\\AllExaminedFiles_LT");
				allExaminedFiles.Write( sdb );
				
				ScView filesNotFound = new ScView( "SdvData.MissingFiles", hlp, "\\FileExplorer_LT\\FilesNotFound_LT");
				filesNotFound.Write( sdb );
				
				ScView FilesWithPermissions = new ScView( "SdvData.FilePermissions", hlp, "\\FileExplorer_LT\\FilesWithPermissions_LT");
				FilesWithPermissions.Write( sdb );
				
				ScView AllExaminedRegistry = new ScView( "SdvData.RegExp", new ObjectName(this), "\\RegExplorer_LT");
				AllExaminedRegistry.Write( sdb );
				
				ScView AllExaminedRegistry1 = new ScView( "SdvData.RegExp", new ObjectName(this), "\\RegExplorer_LT\\AllExaminedRegistry_LT");
				AllExaminedRegistry1.Write( sdb );
				
				ScView RegistryNotFound = new ScView( "SdvData.MissingRegistry", hlp, "\\RegExplorer_LT\\MissingRegistry_LT");
				RegistryNotFound.Write( sdb );		
						
				ScView WithPermissions = new ScView( "SdvData.RegistryPermissions", hlp, "\\RegExplorer_LT\\RegistryWithPermissions_LT");
				WithPermissions.Write( sdb );	
				
				ScView filePermissions = new ScView( "SdvData.FilePermissions", hlp, @"Permissions_LT\FilePermissions_LT");
				filePermissions.Write( sdb );
				
				ScView registryPermissions = new ScView( "SdvData.RegistryPermissions", hlp, @"Permissions_LT\RegistryPermissions_LT");
				registryPermissions.Write( sdb );
				//***********************************************************
								
				BrileRoCmds(sdb);
				
				BrileRoCmdsLog(sdb);
				
				BrileRoViews(sdb);
				
				BrileRoTopCmds(sdb);
				
				Sql.TransactionEnd(sdb);
		
			}
		}// End Constructor
		

		
		
		private void BrileRoCmds( Db db )
		{	
			Sql s = new Sql( db, SdCmdTbl.ToString() );
			s.AddFields( new Field[]{ SdCmdTbl.StartTime_LTH, SdCmdTbl.EndTime_LTH, SdCmdTbl.RunStatus_LTH,
										 SdCmdTbl.Source_LTH});
			// Newest start time comes first, and rows with equal start times are ordered by end
			// time, newest first.
			s.AddOrderBy( SdCmdTbl.StartTime_LTH, SqlInst.OrderBy.descending_enum );
			s.AddOrderBy( SdCmdTbl.EndTime_LTH, SqlInst.OrderBy.descending_enum );
			
			ScGridView sdViewv = new ScGridView(s, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\Alvovio Help\Cmds_LT" );
			sdViewv.Write( db );
		}
		
		private void BrileRoTopCmds( Db db )
		{	
			Sql s = new Sql( db );
			// strftime('%s') turns each time into whole seconds, so Secs is the run length. For
			// example, a start of 10:00:00 and an end of 10:00:07 gives 7. The limit keeps the 50
			// longest runs.
			s.SelectStr = "SELECT (strftime('%s',EndTime_LTH) - strftime('%s',StartTime_LTH)) as Secs, source_lth from sdcmdtbl order by Secs desc limit 50";
			
			ScGridView sdViewv = new ScGridView(s, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\Alvovio Help\TopCmdsBySecs_LT" );
			sdViewv.Write( db );
		}
		
		private void BrileRoCmdsLog( Db db )
		{
			Sql s = new Sql( db, SdCmdLogTbl.ToString() );
			s.AddFields( new Field[]{ SdCmdLogTbl.Time_LTH, SdCmdLogTbl.Source_LTH,
								SdCmdLogTbl.EntryType_LTH, SdCmdLogTbl.Entry_LTH } );
			s.AddOrderBy( SdCmdLogTbl.Time_LTH, SqlInst.OrderBy.descending_enum );
			
			ScGridView sdViewv = new ScGridView(s, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\Alvovio Help\CmdsLog_LT" );
			sdViewv.Write( db );
		}
		
		private void BrileRoViews( Db db )
		{
			Sql s = new Sql( db, SdViewPathTbl.ToString() );
			s.AddFields( new Field[]{ SdViewPathTbl.Path, SdViewTbl.DisplayedBy, SdViewTbl.XmlType, SdViewTbl.XmlAssembly, 
									  SdViewTbl.Source, SdViewTbl.XmlObject } );
			// The inner join keeps only views that have a path row, and a view with several paths
			// yields one row per path.
			s.Join( SqlInst.JoinType.Inner_enum, SdViewTbl.RowId, SdViewPathTbl.ViewRowIdFK );
			// Paths are listed in descending order.
			s.AddOrderBy( SdViewPathTbl.Path, SqlInst.OrderBy.descending_enum );
			
			ScGridView sdViewv = new ScGridView(s, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\Alvovio Help\Views_LT" );
			sdViewv.Write( db );
		}
		
		
	}// End class
	
}
