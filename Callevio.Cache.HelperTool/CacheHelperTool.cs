/*
 * A desktop admin form for a multi-server cache. Each button handler reads the Servers and RAIM
 * fields, builds a fresh CacheClient, disables the form during the call, and reports per-server
 * codes in a dialog. Create turns a user-defined schema into C# source, compiles it in memory and
 * stores the resulting type in _schemas, keyed by region name. _schemas fills the Region combo,
 * and each region change rebuilds the grid columns and the View list from that type and from
 * _views. Query maps JSON entries onto those columns by header, and the lock session it creates is
 * later read back by Set and Remove.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Callevio.Cache.Client;
using Callevio.Cache.HelperTool.SubForm;
using Callevio.Cache.Server.Interface.Contract;
using Callevio.Cache.Server.Interface.Contract.ClientResult;
using Callevio.Cache.Server.Interface.Contract.ServerResult;
using Newtonsoft.Json.Linq;
using System.Reflection;
using MessageBoxHelperLib;
namespace Callevio.Cache.HelperTool
{
    public class CacheHelperTool : Form
    {
		/// <summary>
		/// CompilerVersion v4.0 makes the generated schema classes compile against the .NET 4
		/// compiler.
		/// </summary>
		readonly System.CodeDom.Compiler.CodeDomProvider _provider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("CSharp", new Dictionary<string, string>() { { "CompilerVersion", "v4.0" } });

		/// <summary>
		/// Compiled schema types exist only in this process, so _schemas and _views start empty on
		/// every run.
		/// </summary>
		readonly CompilerParameters _parameters = new CompilerParameters() { GenerateInMemory = true, GenerateExecutable = false };

		/// <summary>
		/// Keys are trimmed region names. Only Create adds entries and only Drop removes them, so
		/// the Region combo, the grid columns and the Add and Set forms all work from this map.
		/// </summary>
		Dictionary<string, Type> _schemas;
		/// <summary>
		/// Holds view names only, and only for regions created with at least one valid view;
		/// regions without views have no key here.
		/// </summary>
		Dictionary<string, List<string>> _views;

        public CacheHelperTool()
        {
            InitializeComponent();

			// Both maps must exist before the selections below, because setting the region index
			// to 0 raises SelectedIndexChanged, and that handler reads _views.
			_schemas = new Dictionary<string, Type>();
			_views = new Dictionary<string, List<string>>();

			// Index 1 is "No", so queries take no lock by default. RAIM index 1 is Mode1. Region
			// index 0 is the "<==Select==>" placeholder, which every handler treats as no region.
			tscbEnableLockSession.SelectedIndex = 1;
			tscbRAIM.SelectedIndex = 1;
			tscbRegion.SelectedIndex = 0;

			// Every assembly loaded in this domain is referenced so generated code can resolve
			// System and client types.
			var tempAssemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach (var tempAssembly in tempAssemblies) {

				_parameters.ReferencedAssemblies.Add(tempAssembly.Location);
			}

			// The client and contract assemblies are added by file name so the [CacheContract] and
			// [CacheMember] attributes resolve even if they are not loaded yet.
			_parameters.ReferencedAssemblies.Add("Callevio.Cache.Client.dll");
			_parameters.ReferencedAssemblies.Add("Callevio.Cache.Server.Interface.dll");
        }

		/// <summary>
		/// Order must match the tscbRAIM items: Mode0, Mode1, Mode5, Mode5Plus. Any other index
		/// falls back to Mode1, the default selection.
		/// </summary>
		RAIM GetRAIMSelected()
		{
			switch (tscbRAIM.SelectedIndex) { 
			
				case 0: return RAIM.Mode0;
				case 1: return RAIM.Mode1;
				case 2: return RAIM.Mode5;
				case 3: return RAIM.Mode5Plus;
				default: return RAIM.Mode1;
			}
		}

		void DisableFunction()
		{ 
		
		}

		/// <summary>
		/// With the placeholder region selected the click does nothing and shows no message.
		/// Otherwise it picks one of four client calls from the View and Order fields, records the
		/// session, reports errors, then fills the grid row by row.
		/// </summary>
		private void tsbQuery_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0) { 

				// The client calls are synchronous, so disabling the whole form blocks other
				// clicks until the finally block runs.
				this.Enabled = false;

				try
				{
					// Rows are cleared before the call, so a failed query leaves an empty grid
					// while the region's columns stay in place.
					dgvCache.Rows.Clear();

					// The Servers text holds endpoints separated by '#', and empty segments are
					// dropped, so "a#b#" gives two servers. A new client is built per click from
					// the current text.
					var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

					// A session exists only when QueryLock is "Yes" (index 0): a new GUID in "N"
					// format, 32 hex digits without hyphens.
					var lockSession = tscbEnableLockSession.SelectedIndex == 0 ? System.Guid.NewGuid().ToString("N") : null;

					int lockSeconds = 0;

					// TryParse leaves lockSeconds at 0 when the text is not an integer.
					int.TryParse(tstbLockSeconds.Text, out lockSeconds);

					// Stays null only when a client call throws, and in that case control jumps to
					// the catch without reading it.
					GetWithFilterClientResult<string, GetWithFilterServerResult> result = null;

					// View index 0 is "<==NoUse==>". Top is parsed only when an order is given;
					// without an order it is ignored.
					if (tscbView.SelectedIndex == 0)
					{
						if (string.IsNullOrWhiteSpace(tstbOrder.Text))
						{
							// The filter text is sent as typed, untrimmed, and the region name is
							// the combo's display text.
							result = client.GetWithFilter<string>(tscbRegion.SelectedItem.ToString(), tstbFilter.Text, lockSession, lockSeconds);
						}
						else
						{
							var top = 0;

							if (int.TryParse(tstbTop.Text, out top))
							{
								// With Order "Age desc" and Top "10", this call gets top = 10 and
								// the trimmed order text, while the filter again goes untrimmed.
								result = client.GetWithFilterAndTop<string>(tscbRegion.SelectedItem.ToString(), tstbFilter.Text, top, tstbOrder.Text.Trim(), lockSession, lockSeconds);
							}
							else
							{
								// The return still runs the finally block, so the form is
								// re-enabled with the grid already cleared.
								MessageBoxHelper.ShowError("wrong top count!");

								return;
							}
						}	
					}
					else
					{
						if (string.IsNullOrWhiteSpace(tstbOrder.Text))
						{
							// The view name is the combo text, one of the names stored in _views
							// for this region.
							result = client.GetWithFilterUsingView<string>(tscbRegion.SelectedItem.ToString(), tstbFilter.Text, tscbView.SelectedItem.ToString(), lockSession, lockSeconds);
						}
						else
						{
							var top = 0;

							if (int.TryParse(tstbTop.Text, out top))
							{
								result = client.GetWithFilterAndTopUsingView<string>(tscbRegion.SelectedItem.ToString(), tstbFilter.Text, tscbView.SelectedItem.ToString(), top, tstbOrder.Text.Trim(), lockSession, lockSeconds);
							}
							else
							{
								MessageBoxHelper.ShowError("wrong top count!");

								return;
							}
						}	
					}

                    // Set and Remove reuse this session. A query without a lock stores null here
                    // and so clears the previous session.
                    tstbLockSession.Text = lockSession;

					// After the error dialog the rows in result.Objects are still loaded below.
					if (result.HasError)
					{
						// One server/code pair is added per entry in ServerResults, so two servers
						// produce two pairs under the header.
						var errMsg = new StringBuilder();

						errMsg.AppendLine("query occur some error!");

						errMsg.AppendLine("==============================");

						foreach (var item in result.ServerResults)
						{
							errMsg.AppendLine("server:" + item.Key);
							errMsg.AppendLine("    code:" + item.Value.Code);
						}

						new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
					}

					
					foreach(var item in result.Objects)
					{
						// The per-row try means an entry that fails to parse or map only shows a
						// warning and is left out of the grid.
						try { 
                           
							// Values follow column order, key first and then one per remaining
							// column, so the array length always equals the column count that
							// Rows.Add expects.
							var dr = new List<object>();

							dr.Add(item.Key);

							// Data must be a JSON object; any other payload throws here and lands
							// in the per-row catch.
							var jsonItem = JObject.Parse(item.Value.Data);

							foreach (DataGridViewColumn column in dgvCache.Columns)
							{
								// Columns are matched to JSON properties by header text. The
								// "_key" column is filled from the entry key above, and a missing
								// property leaves an empty cell.
								if (column.HeaderText != "_key") { 

									// The children of a JObject are its JProperty entries, so the
									// cast yields the property, and its name is compared to the
									// header exactly, case included.
									var jsonValue = jsonItem.Children().SingleOrDefault(x => (x as JProperty).Name == column.HeaderText);

									if(jsonValue == null) 
                                    {
                                        dr.Add(null);
                                    }
                                    else
                                    {
                                        // Only scalar JValue values convert here, a null one to an
                                        // empty cell; any other shape throws and the row is skipped
                                        // by the catch below.
                                        dr.Add(((jsonValue as JProperty).Value as JValue).Value?.ToString());
                                    }
								}
							}

							dgvCache.Rows.Add(dr.ToArray());
						}
						catch(Exception ex)
						{
							MessageBoxHelper.ShowWarning(ex.Message);
						}
					}

				}
				catch (Exception ex)
				{
					// Failures outside the row loop, such as a client call that throws, end the
					// whole query with one error box.
					MessageBoxHelper.ShowError(ex.Message);
				}
				finally { 

					this.Enabled = true;
				}	
			}
		}

		/// <summary>
		/// Opens the add form for the region's compiled type and sends the object built there,
		/// under the trimmed key with the expiry time. Unlike Set, it passes no lock session.
		/// </summary>
		private void tsbAdd_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0) { 

				this.Enabled = false;

				try { 
				
					// Regions in the combo come only from _schemas, so the selected name is a key
					// there.
					var form = new AddCacheForm(_schemas[tscbRegion.SelectedItem.ToString()]);

					// Cancelling the dialog builds no client and sends nothing.
					if (form.ShowDialog() == DialogResult.OK) {
					
						var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

						// double.Parse throws on non-numeric ExpireSeconds; the catch shows the
						// message and nothing is sent. The default 1800 is 30 minutes.
						var result = client.Add(tscbRegion.SelectedItem.ToString(), form.tstbKey.Text.Trim(), form.CacheObject, TimeSpan.FromSeconds(double.Parse(tstbExpireSeconds.Text)));

						if (result.HasError)
						{
							var errMsg = new StringBuilder();

							errMsg.AppendLine("add occur some error!");

							errMsg.AppendLine("==============================");

							foreach (var item in result.ServerResults)
							{
								errMsg.AppendLine("server:" + item.Key);
								errMsg.AppendLine("    code:" + item.Value.Code);
							}

							new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
						}
					}
				}
				catch (Exception ex)
				{
					MessageBoxHelper.ShowError(ex.Message);
				}
				finally
				{
					this.Enabled = true;
				}
			}
			else
			{
				MessageBoxHelper.ShowInfo("need select region first!");
			}
		}

		/// <summary>
		/// Edits the selected grid row through SetCacheForm and writes the result back with Set.
		/// When no row is selected the click does nothing and shows no message.
		/// </summary>
		private void tsbSet_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0)
			{
				if (dgvCache.SelectedRows.Count != 0)
				{
					this.Enabled = false;

					// Non-blank cells of the selected row, keyed by header (including "_key"),
					// pre-fill the edit form. Blank cells are left out.
					var data = new Dictionary<string, string>() ;

					try
					{
						string temp;

						foreach (DataGridViewColumn item in dgvCache.Columns)
						{
							// Cells are looked up by column Name ("col" plus the property), but
							// the dictionary is keyed by HeaderText, which is the bare property
							// name.
							temp = dgvCache.SelectedRows[0].Cells[item.Name].Value as string;

							if (!string.IsNullOrWhiteSpace(temp))
							{
								data.Add(item.HeaderText, temp);
							}
						}


						// Cell 0 is the "_key" column.
						var form = new SetCacheForm(dgvCache.SelectedRows[0].Cells[0].Value.ToString(), _schemas[tscbRegion.SelectedItem.ToString()], data);

						// Only an OK result contacts the servers. The key sent is read from the
						// form's key box after the dialog closes, not from the grid row.
						if (form.ShowDialog() == DialogResult.OK) { 
						
							var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

							// A blank session in the status bar is passed as null.
							var result = client.Set(tscbRegion.SelectedItem.ToString(), form.tstbKey.Text.Trim(), form.CacheObject, TimeSpan.FromSeconds(double.Parse(tstbExpireSeconds.Text)), string.IsNullOrWhiteSpace(tstbLockSession.Text) ? null : tstbLockSession.Text,true);

							if (result.HasError)
							{
								var errMsg = new StringBuilder();

								errMsg.AppendLine("create occur some error!");

								errMsg.AppendLine("==============================");

								foreach (var item in result.ServerResults)
								{
									errMsg.AppendLine("server:" + item.Key);
									errMsg.AppendLine("    code:" + item.Value.Code);
								}

								new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
							}
						}
					}
					catch (Exception ex)
					{
						MessageBoxHelper.ShowError(ex.Message);
					}
					finally
					{
						this.Enabled = true;
					}
				}
			}
			else
			{
				MessageBoxHelper.ShowInfo("need select region first!");
			}
		}

		/// <summary>
		/// Removes the entry whose key is in the first cell of the selected row. The grid is not
		/// refreshed afterwards, so the row stays visible until the next query.
		/// </summary>
		private void tsbRemove_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0)
			{
				if (dgvCache.SelectedRows.Count != 0)
				{
					this.Enabled = false;

					try
					{
						// The confirmation is shown while the main form is disabled, and a No
						// leaves the entry untouched.
						if (MessageBoxHelper.ShowQuery(string.Format("remove cache item key : {0} ?", dgvCache.SelectedRows[0].Cells[0].Value.ToString())) == DialogResult.Yes)
						{
							var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

							var result = client.Remove(tscbRegion.SelectedItem.ToString(), dgvCache.SelectedRows[0].Cells[0].Value.ToString(), string.IsNullOrWhiteSpace(tstbLockSession.Text) ? null : tstbLockSession.Text);

							if (result.HasError)
							{
								var errMsg = new StringBuilder();

								errMsg.AppendLine("remove occur some error!");

								errMsg.AppendLine("==============================");

								foreach (var item in result.ServerResults)
								{
									errMsg.AppendLine("server:" + item.Key);
									errMsg.AppendLine("    code:" + item.Value.Code);
								}

								new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
							}
						}
					}
					catch (Exception ex)
					{
						MessageBoxHelper.ShowError(ex.Message);
					}
					finally
					{
						this.Enabled = true;
					}
				}
			}
			else
			{
				MessageBoxHelper.ShowInfo("need select region first!");
			}
		}

		/// <summary>
		/// Asks the servers for the selected region's entry count and shows all the text in one
		/// information dialog.
		/// </summary>
		private void tsbCount_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0)
			{
				this.Enabled = false;

				try
				{

					var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

					var info = new StringBuilder();

					var result = client.Count(tscbRegion.SelectedItem.ToString());

					if (result.HasError)
					{
						info.AppendLine("query count occur some error!");

						info.AppendLine("==============================");

						// On error the counts come from ServerResults, so each server appears with
						// its code next to its count.
						foreach (var item in result.ServerResults)
						{
							info.AppendLine("server:" + item.Key);
							info.AppendLine("    code:" + item.Value.Code);
							info.AppendLine("    count:" + item.Value.Count);
						}
					}
					else {

						// Without errors only the per-server counts are listed.
						foreach (var item in result.Counts)
						{
							info.AppendLine("server:" + item.Key);
							info.AppendLine("    count:" + item.Value);
						}
					}

					// The dialog is shown in both branches, with or without an error header.
					new InformationForm(info.ToString()).ShowDialog();
				}
				catch (Exception ex)
				{
					MessageBoxHelper.ShowError(ex.Message);
				}
				finally
				{
					this.Enabled = true;
				}
			}
			else
			{
				MessageBoxHelper.ShowInfo("need select region first!");
			}
		}

		/// <summary>
		/// Lists, for each server, every region it reports, with that region's schema, count and
		/// operation figures.
		/// </summary>
		private void tsbStatistics_Click(object sender, EventArgs e)
		{
			this.Enabled = false;

			try
			{

				var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

				var info = new StringBuilder();

				var result = client.Statistics();

				// Statistics and memory are not tied to a region, so they need no selection. Every
				// server is listed with its code, with an error header on top only when one
				// failed.
				if (result.HasError) {

					info.AppendLine("query count occur some error!");

					info.AppendLine("==============================");
				}

				foreach (var item in result.ServerResults) {

					info.AppendLine("server:" + item.Key);
					info.AppendLine("    code:" + item.Value.Code);

					// The loop is nested: a server reporting three regions adds three region
					// blocks under its code line.
					foreach (var statistics in item.Value.Statistics)
					{
						info.AppendLine("    region:" + statistics.Key);
						info.AppendLine("      schema:" + statistics.Value.Schema);
						info.AppendLine("      count:" + statistics.Value.Count);
						info.AppendLine("      operation:" + statistics.Value.Operation);
					}
				}

				new InformationForm(info.ToString()).ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(ex.Message);
			}
			finally
			{
				this.Enabled = true;
			}
		}

		void tstbRegion_TextChanged(object sender, EventArgs e)
		{
            dgvCache.Rows.Clear();
            dgvCache.Columns.Clear();
			_schemas = null;
		}

		/// <summary>
		/// Collects a schema, generates C# source under a random class name and shows it for
		/// confirmation. It then compiles the source in memory, looks up the type and validates the
		/// views. Finally it registers the region locally, refreshes the combo and, if asked,
		/// creates the region on the servers.
		/// </summary>
		private void tsbCreate_Click(object sender, EventArgs e)
		{
			var form = new CreateSchemaForm();

			if (form.ShowDialog() == DialogResult.OK)
			{
                this.Enabled = false;

                try
				{
					// Created up front from the current Servers text, though it is used only when
					// SendToServer is set.
					var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

					var code = new StringBuilder();

					// Random 16-letter name, see GetRandomClassName; the same name is used below
					// to find the type in the compiled assembly.
					var className = GetRandomClassName();

					var properties = new List<string>();

					code.AppendLine("//code generate for cache contract");
					code.AppendLine("using System;");
					code.AppendLine("using System.Collections.Generic;");
					code.AppendLine("using System.Text;");
					code.AppendLine("using Callevio.Cache.Client;");
					code.AppendLine("using Callevio.Cache.Client.Attribute;");
					code.AppendLine("namespace Callevio.Cache.HelperTool {");
					code.AppendLine("	[CacheContract]");
					code.AppendLine("	public class " + className + " {");

					// Each key becomes a property name and each value is pasted in verbatim as its
					// C# type, so "Age" with "int" yields "public int Age {get;set;}".
					foreach (var item in form.Schema)
					{
						// Lowercased so view columns can be checked without regard to case.
						properties.Add(item.Key.ToLower());

						code.AppendLine("		[CacheMember]");
						code.AppendLine("		public " + item.Value + " " + item.Key + " {get;set;}");
					}

					code.AppendLine("	}");
					code.AppendLine("}");

					var confirmForm = new ConfirmSchemaForm();

					confirmForm.txtCode.Text = code.ToString();

					if (confirmForm.ShowDialog() == DialogResult.OK) {

						// Region names are compared after trimming; a duplicate is rejected before
						// compiling.
						if (!_schemas.ContainsKey(form.tstbRegion.Text.Trim()))
						{
                            // The code compiled is the dialog's text, not the generated text, so
                            // edits made there take effect. The lookup below still expects the
                            // generated namespace and class name, so renaming the class in the
                            // dialog makes it return null and ends in "compile code error".
                            var result = _provider.CompileAssemblyFromSource(_parameters, new string[] { confirmForm.txtCode.Text });

							// Every compiler message, warnings included, is appended without
							// separators after "compile code error".
							if (result.Errors.HasErrors) {

								var temp = new StringBuilder();

								foreach (CompilerError err in result.Errors) {

									temp.Append(err.ToString());
								}

								MessageBoxHelper.ShowError("compile code error" + temp.ToString());

								// Returning here leaves _schemas, _views and the combo unchanged.
								return;
							}

							var assembly = result.CompiledAssembly;

							var type = assembly.GetType("Callevio.Cache.HelperTool." + className);

							if (type != null)
							{
								// The type is added before the views are checked, so a failed
								// check has exactly one entry to take out.
								_schemas.Add(form.tstbRegion.Text.Trim(), type);

								if (form.View != null && form.View.Count != 0) {

									foreach (var item in form.View) {

										// Duplicates are checked within one view only; two views
										// may use the same columns.
										var indexs = new List<string>();

										var flg = true;

										string temp;

										// Each view value is a comma list of columns, each
										// optionally followed by asc or desc. For "Age desc, Name"
										// this yields "age" and "name". Each name must be a schema
										// property (case-insensitive) and may appear only once.
										foreach (var lowerTemp in item.Value.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries)) {

											// " Age DESC" lowers to " age desc", the word-bounded
											// pattern removes "desc", and Trim gives "age".
											// "ascending" stays whole because no word boundary
											// follows "asc", while a property named just asc or
											// desc becomes empty and fails the check.
											temp = Regex.Replace(lowerTemp.ToLower(), @"\b(asc|desc)\b", string.Empty).Trim();

											if (!properties.Contains(temp))
											{
												flg = false;
												break;
											}
											else { 
											
												if(indexs.Contains(temp)) { 

													flg = false;
													break;
												}
											}

											indexs.Add(temp);
										}

										// Returning here takes the schema added above out of
										// _schemas again, so the region can be created anew with
										// corrected views; nothing is sent to the servers.
										if (!flg)
										{
											_schemas.Remove(form.tstbRegion.Text.Trim());
											MessageBoxHelper.ShowError("wrong view setting!");

											return;
										}
									}

									// Only the view names go to the View combo; the full
									// definitions go to the servers in Create.
									_views.Add(form.tstbRegion.Text.Trim(), form.View.Keys.ToList());
								}

								// Selecting the new region raises SelectedIndexChanged, which
								// rebuilds the grid columns and View list for it.
								RefreshRegionCombox(form.tstbRegion.Text.Trim());
							}
							else
							{
								MessageBoxHelper.ShowError("compile code error");

								return;
							}

							// The schema is registered locally whether or not it is sent, so a
							// region that already exists on the servers can be defined here just
							// to browse it.
							if (form.SendToServer)
							{
								// The view dictionary is passed as is, so it is null or empty when
								// the form supplied no views.
								var createResult = client.Create(form.tstbRegion.Text.Trim(), _schemas[form.tstbRegion.Text.Trim()], form.View);

								if (createResult.HasError)
								{
									var errMsg = new StringBuilder();

									errMsg.AppendLine("create occur some error!");

									errMsg.AppendLine("==============================");

									foreach (var item in createResult.ServerResults)
									{
										errMsg.AppendLine("server:" + item.Key);
										errMsg.AppendLine("    code:" + item.Value.Code);
									}

									new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
								}
							}
						}
						else
						{
							MessageBoxHelper.ShowError("region had exist");

						}
					}


				}
				catch (Exception ex)
				{
					MessageBoxHelper.ShowError(ex.Message);
				}
				finally
				{
					this.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Rebuilds the list from _schemas with the placeholder at index 0. The selection change
		/// raises SelectedIndexChanged, which rebuilds the grid columns.
		/// </summary>
		void RefreshRegionCombox(string selected)
		{
			tscbRegion.Items.Clear();

			tscbRegion.Items.Add("<==Select==>");

			// The combo follows the dictionary's enumeration order; no sorting is applied.
			foreach (var item in _schemas)
			{
				tscbRegion.Items.Add(item.Key);
			}

			// Drop passes null, which falls back to the placeholder and through
			// SelectedIndexChanged clears the grid columns and the view list.
			if (selected != null && _schemas.ContainsKey(selected))
			{
				tscbRegion.SelectedItem = selected;
			}
			else
			{
				tscbRegion.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// 16 letters from 'A' to 'Z' (Next's upper bound 91 is exclusive), so the name is always a
		/// valid C# identifier.
		/// </summary>
		string GetRandomClassName()
		{
			var chars = new StringBuilder();

			var rand = new Random();

			// Each of the 16 positions takes one of 26 letters, giving 26^16 possible names.
			for (var i = 0; i < 16; i++)
			{
				chars.Append((char)rand.Next(65, 91));
			}

			return chars.ToString();
		}

		/// <summary>
		/// The &amp;&amp; skips the confirmation entirely when the placeholder is selected, and the
		/// question is asked before the form is disabled.
		/// </summary>
		private void tsbDrop_Click(object sender, EventArgs e)
		{
			if (tscbRegion.SelectedIndex != 0 && MessageBoxHelper.ShowQuery(string.Format("drop region : {0} ?", tscbRegion.SelectedItem.ToString())) == DialogResult.Yes) 
            {
                this.Enabled = false;

                try
				{
					var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

					var result = client.Drop(tscbRegion.SelectedItem.ToString());

					if (result.HasError)
					{
						var errMsg = new StringBuilder();

						errMsg.AppendLine("drop occur some error!");

						errMsg.AppendLine("==============================");

						foreach (var item in result.ServerResults)
						{
							errMsg.AppendLine("server:" + item.Key);
							errMsg.AppendLine("    code:" + item.Value.Code);
						}

						new SubForm.ErrorForm(errMsg.ToString()).ShowDialog();
					}

					// The local schema is removed even when some servers reported an error.
					_schemas.Remove(tscbRegion.SelectedItem.ToString());
					_views.Remove(tscbRegion.SelectedItem.ToString());

					// The combo is rebuilt without the dropped region and returns to the
					// placeholder.
					RefreshRegionCombox(null);
				}
				catch (Exception ex)
				{
					MessageBoxHelper.ShowError(ex.Message);
				}
				finally
				{
					this.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Needs no region. Used and limit are printed as the servers report them, with no unit
		/// conversion, and an error header is added only when some server failed.
		/// </summary>
		private void tsbMemory_Click(object sender, EventArgs e)
		{
			this.Enabled = false;

			try
			{

				var client = new CacheClient(tstbServers.Text.Trim().Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries), GetRAIMSelected());

				var info = new StringBuilder();

				var result = client.Memory();

				if (result.HasError)
				{
					info.AppendLine("query memory occur some error!");

					info.AppendLine("==============================");
				}

				foreach (var item in result.ServerResults)
				{
					info.AppendLine("server:" + item.Key);
					info.AppendLine("    code:" + item.Value.Code);
					info.AppendLine("    used:" + item.Value.Used);
					info.AppendLine("    limit:" + item.Value.Limit);
				}

				new InformationForm(info.ToString()).ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowError(ex.Message);
			}
			finally
			{
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Grid layout: "_key" first, then one column per public instance property of the compiled
		/// type. The header is the property name (used by Query and Set) and the column name is
		/// "col" plus the property name.
		/// </summary>
		private void tscbRegion_SelectedIndexChanged(object sender, EventArgs e)
		{
            // Runs on the constructor's initial selection and after RefreshRegionCombox as well as
            // on user choice, so it must work with the placeholder selected.
            this.Enabled = false;

			try
			{
                dgvCache.Rows.Clear();

				dgvCache.Columns.Clear();

				if (tscbRegion.SelectedIndex != 0)
				{
					dgvCache.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "_key", Name = "col_key", ValueType = typeof(string) });

					// Column order after "_key" is whatever GetProperties returns. Query builds
					// rows in the same column order and both Query and Set match by header, so
					// neither depends on a fixed order.
					foreach (var item in _schemas[tscbRegion.SelectedItem.ToString()].GetProperties( BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty))
					{
						dgvCache.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = item.Name, Name = "col" + item.Name, ValueType = typeof(string) });
					}
				}

				tscbView.Items.Clear();

				tscbView.Items.Add("<==NoUse==>");

				// At index 0 the placeholder is selected; it is not a key in _views, so only
				// "<==NoUse==>" is listed.
				if (_views.ContainsKey(tscbRegion.SelectedItem.ToString())) {

					tscbView.Items.AddRange(_views[tscbRegion.SelectedItem.ToString()].ToArray());
				}

				// Resetting to index 0 means a newly chosen region always starts with no view.
				tscbView.SelectedIndex = 0;
			}
            catch(Exception ex)
            {
                MessageBoxHelper.ShowError(ex.Message);

            }
            finally
            {
                this.Enabled = true;

            }
		}

		/// <summary>
		/// The designer container is disposed only on an explicit Dispose, not during finalization.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the three tool strips, the grid and the status bar, and wires the button Click
		/// events and the region combo's SelectedIndexChanged to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CacheHelperTool));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.tstbLockSession = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.tsmiHelper = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.tstbServers = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
			this.tscbRAIM = new System.Windows.Forms.ToolStripComboBox();
			this.tsbStatistics = new System.Windows.Forms.ToolStripButton();
			this.tsbMemory = new System.Windows.Forms.ToolStripButton();
			this.dgvCache = new System.Windows.Forms.DataGridView();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
			this.tstbFilter = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel8 = new System.Windows.Forms.ToolStripLabel();
			this.tstbOrder = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel9 = new System.Windows.Forms.ToolStripLabel();
			this.tstbTop = new System.Windows.Forms.ToolStripTextBox();
			this.tsbQuery = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbAdd = new System.Windows.Forms.ToolStripButton();
			this.tsbSet = new System.Windows.Forms.ToolStripButton();
			this.tsbRemove = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbCount = new System.Windows.Forms.ToolStripButton();
			this.toolStrip4 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
			this.tscbEnableLockSession = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripLabel10 = new System.Windows.Forms.ToolStripLabel();
			this.tstbLockSeconds = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
			this.tstbExpireSeconds = new System.Windows.Forms.ToolStripTextBox();
			this.toolStripLabel6 = new System.Windows.Forms.ToolStripLabel();
			this.tscbRegion = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripLabel7 = new System.Windows.Forms.ToolStripLabel();
			this.tscbView = new System.Windows.Forms.ToolStripComboBox();
			this.tsbCreate = new System.Windows.Forms.ToolStripButton();
			this.tsbDrop = new System.Windows.Forms.ToolStripButton();
			this.statusStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvCache)).BeginInit();
			this.toolStrip2.SuspendLayout();
			this.toolStrip4.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripStatusLabel1,
			this.tstbLockSession});
			this.statusStrip1.Location = new System.Drawing.Point(0, 540);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(892, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(91, 17);
			this.toolStripStatusLabel1.Text = "LockSession：";
			// 
			// tstbLockSession
			// 
			this.tstbLockSession.AutoSize = false;
			this.tstbLockSession.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.tstbLockSession.Name = "tstbLockSession";
			this.tstbLockSession.Size = new System.Drawing.Size(300, 17);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmiHelper});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(892, 25);
			this.menuStrip1.TabIndex = 2;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// tsmiHelper
			// 
			this.tsmiHelper.Name = "tsmiHelper";
			this.tsmiHelper.Size = new System.Drawing.Size(59, 21);
			this.tsmiHelper.Text = "Helper";
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripLabel1,
			this.tstbServers,
			this.toolStripLabel3,
			this.tscbRAIM,
			this.tsbStatistics,
			this.tsbMemory});
			this.toolStrip1.Location = new System.Drawing.Point(0, 25);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(892, 25);
			this.toolStrip1.TabIndex = 3;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(63, 22);
			this.toolStripLabel1.Text = "Servers：";
			// 
			// tstbServers
			// 
			this.tstbServers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbServers.Name = "tstbServers";
			this.tstbServers.Size = new System.Drawing.Size(400, 25);
			this.tstbServers.Text = "net.tcp://localhost:48088//cache";
			// 
			// toolStripLabel3
			// 
			this.toolStripLabel3.Name = "toolStripLabel3";
			this.toolStripLabel3.Size = new System.Drawing.Size(52, 22);
			this.toolStripLabel3.Text = "RAIM：";
			// 
			// tscbRAIM
			// 
			this.tscbRAIM.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tscbRAIM.Items.AddRange(new object[] {
			"Mode0",
			"Mode1",
			"Mode5",
			"Mode5Plus"});
			this.tscbRAIM.Name = "tscbRAIM";
			this.tscbRAIM.Size = new System.Drawing.Size(80, 25);
			// 
			// tsbStatistics
			// 
			this.tsbStatistics.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbStatistics.Image = ((System.Drawing.Image)(resources.GetObject("tsbStatistics.Image")));
			this.tsbStatistics.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbStatistics.Name = "tsbStatistics";
			this.tsbStatistics.Size = new System.Drawing.Size(23, 22);
			this.tsbStatistics.Text = "Statistics";
			this.tsbStatistics.Click += new System.EventHandler(this.tsbStatistics_Click);
			// 
			// tsbMemory
			// 
			this.tsbMemory.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbMemory.Image = ((System.Drawing.Image)(resources.GetObject("tsbMemory.Image")));
			this.tsbMemory.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbMemory.Name = "tsbMemory";
			this.tsbMemory.Size = new System.Drawing.Size(23, 22);
			this.tsbMemory.Text = "Memory";
			this.tsbMemory.Click += new System.EventHandler(this.tsbMemory_Click);
			// 
			// dgvCache
			// 
			this.dgvCache.AllowUserToAddRows = false;
			this.dgvCache.AllowUserToDeleteRows = false;
			this.dgvCache.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.dgvCache.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvCache.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgvCache.Location = new System.Drawing.Point(0, 100);
			this.dgvCache.MultiSelect = false;
			this.dgvCache.Name = "dgvCache";
			this.dgvCache.ReadOnly = true;
			this.dgvCache.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.dgvCache.RowTemplate.Height = 23;
			this.dgvCache.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvCache.Size = new System.Drawing.Size(892, 440);
			this.dgvCache.TabIndex = 4;
			// 
			// toolStrip2
			// 
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripLabel2,
			this.tstbFilter,
			this.toolStripLabel8,
			this.tstbOrder,
			this.toolStripLabel9,
			this.tstbTop,
			this.tsbQuery,
			this.toolStripSeparator1,
			this.tsbAdd,
			this.tsbSet,
			this.tsbRemove,
			this.toolStripSeparator2,
			this.tsbCount});
			this.toolStrip2.Location = new System.Drawing.Point(0, 75);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(892, 25);
			this.toolStrip2.TabIndex = 5;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// toolStripLabel2
			// 
			this.toolStripLabel2.Name = "toolStripLabel2";
			this.toolStripLabel2.Size = new System.Drawing.Size(48, 22);
			this.toolStripLabel2.Text = "Filter：";
			// 
			// tstbFilter
			// 
			this.tstbFilter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbFilter.Name = "tstbFilter";
			this.tstbFilter.Size = new System.Drawing.Size(250, 25);
			// Mono sizes a ToolStripTextBox by its text alone, so an empty box keeps its
			// designed width only through the minimum size of its TextBox.
			this.tstbFilter.TextBox.MinimumSize = new System.Drawing.Size(250, 0);
			// 
			// toolStripLabel8
			// 
			this.toolStripLabel8.Name = "toolStripLabel8";
			this.toolStripLabel8.Size = new System.Drawing.Size(55, 22);
			this.toolStripLabel8.Text = "Order：";
			// 
			// tstbOrder
			// 
			this.tstbOrder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbOrder.Name = "tstbOrder";
			this.tstbOrder.Size = new System.Drawing.Size(150, 25);
			this.tstbOrder.TextBox.MinimumSize = new System.Drawing.Size(150, 0);
			// 
			// toolStripLabel9
			// 
			this.toolStripLabel9.Name = "toolStripLabel9";
			this.toolStripLabel9.Size = new System.Drawing.Size(43, 22);
			this.toolStripLabel9.Text = "Top：";
			// 
			// tstbTop
			// 
			this.tstbTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbTop.Name = "tstbTop";
			this.tstbTop.Size = new System.Drawing.Size(50, 25);
			this.tstbTop.TextBox.MinimumSize = new System.Drawing.Size(50, 0);
			// 
			// tsbQuery
			// 
			this.tsbQuery.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbQuery.Image = ((System.Drawing.Image)(resources.GetObject("tsbQuery.Image")));
			this.tsbQuery.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbQuery.Name = "tsbQuery";
			this.tsbQuery.Size = new System.Drawing.Size(23, 22);
			this.tsbQuery.Text = "Query";
			this.tsbQuery.Click += new System.EventHandler(this.tsbQuery_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbAdd
			// 
			this.tsbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbAdd.Image = ((System.Drawing.Image)(resources.GetObject("tsbAdd.Image")));
			this.tsbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbAdd.Name = "tsbAdd";
			this.tsbAdd.Size = new System.Drawing.Size(23, 22);
			this.tsbAdd.Text = "Add";
			this.tsbAdd.Click += new System.EventHandler(this.tsbAdd_Click);
			// 
			// tsbSet
			// 
			this.tsbSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbSet.Image = ((System.Drawing.Image)(resources.GetObject("tsbSet.Image")));
			this.tsbSet.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbSet.Name = "tsbSet";
			this.tsbSet.Size = new System.Drawing.Size(23, 22);
			this.tsbSet.Text = "Set";
			this.tsbSet.Click += new System.EventHandler(this.tsbSet_Click);
			// 
			// tsbRemove
			// 
			this.tsbRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbRemove.Image = ((System.Drawing.Image)(resources.GetObject("tsbRemove.Image")));
			this.tsbRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbRemove.Name = "tsbRemove";
			this.tsbRemove.Size = new System.Drawing.Size(23, 22);
			this.tsbRemove.Text = "Remove";
			this.tsbRemove.Click += new System.EventHandler(this.tsbRemove_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// tsbCount
			// 
			this.tsbCount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbCount.Image = ((System.Drawing.Image)(resources.GetObject("tsbCount.Image")));
			this.tsbCount.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCount.Name = "tsbCount";
			this.tsbCount.Size = new System.Drawing.Size(23, 22);
			this.tsbCount.Text = "Count";
			this.tsbCount.Click += new System.EventHandler(this.tsbCount_Click);
			// 
			// toolStrip4
			// 
			this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripLabel4,
			this.tscbEnableLockSession,
			this.toolStripLabel10,
			this.tstbLockSeconds,
			this.toolStripLabel5,
			this.tstbExpireSeconds,
			this.toolStripLabel6,
			this.tscbRegion,
			this.toolStripLabel7,
			this.tscbView,
			this.tsbCreate,
			this.tsbDrop});
			this.toolStrip4.Location = new System.Drawing.Point(0, 50);
			this.toolStrip4.Name = "toolStrip4";
			this.toolStrip4.Size = new System.Drawing.Size(892, 25);
			this.toolStrip4.TabIndex = 7;
			this.toolStrip4.Text = "toolStrip4";
			// 
			// toolStripLabel4
			// 
			this.toolStripLabel4.Name = "toolStripLabel4";
			this.toolStripLabel4.Size = new System.Drawing.Size(82, 22);
			this.toolStripLabel4.Text = "QueryLock：";
			// 
			// tscbEnableLockSession
			// 
			this.tscbEnableLockSession.AutoSize = false;
			this.tscbEnableLockSession.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tscbEnableLockSession.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.tscbEnableLockSession.Items.AddRange(new object[] {
			"Yes",
			"No"});
			this.tscbEnableLockSession.Name = "tscbEnableLockSession";
			this.tscbEnableLockSession.Size = new System.Drawing.Size(50, 25);
			// 
			// toolStripLabel10
			// 
			this.toolStripLabel10.Name = "toolStripLabel10";
			this.toolStripLabel10.Size = new System.Drawing.Size(96, 22);
			this.toolStripLabel10.Text = "LockSeconds：";
			// 
			// tstbLockSeconds
			// 
			this.tstbLockSeconds.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbLockSeconds.Name = "tstbLockSeconds";
			this.tstbLockSeconds.Size = new System.Drawing.Size(50, 25);
			this.tstbLockSeconds.Text = "30";
			this.tstbLockSeconds.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// toolStripLabel5
			// 
			this.toolStripLabel5.Name = "toolStripLabel5";
			this.toolStripLabel5.Size = new System.Drawing.Size(105, 22);
			this.toolStripLabel5.Text = "ExpireSeconds：";
			// 
			// tstbExpireSeconds
			// 
			this.tstbExpireSeconds.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tstbExpireSeconds.Name = "tstbExpireSeconds";
			this.tstbExpireSeconds.Size = new System.Drawing.Size(50, 25);
			this.tstbExpireSeconds.Text = "1800";
			this.tstbExpireSeconds.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// toolStripLabel6
			// 
			this.toolStripLabel6.Name = "toolStripLabel6";
			this.toolStripLabel6.Size = new System.Drawing.Size(61, 22);
			this.toolStripLabel6.Text = "Region：";
			// 
			// tscbRegion
			// 
			this.tscbRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tscbRegion.Items.AddRange(new object[] {
			"<==Select==>"});
			this.tscbRegion.Name = "tscbRegion";
			this.tscbRegion.Size = new System.Drawing.Size(110, 25);
			this.tscbRegion.SelectedIndexChanged += new System.EventHandler(this.tscbRegion_SelectedIndexChanged);
			// 
			// toolStripLabel7
			// 
			this.toolStripLabel7.Name = "toolStripLabel7";
			this.toolStripLabel7.Size = new System.Drawing.Size(69, 22);
			this.toolStripLabel7.Text = "UseView：";
			// 
			// tscbView
			// 
			this.tscbView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tscbView.Items.AddRange(new object[] {
			"<==NoUse==>"});
			this.tscbView.Name = "tscbView";
			this.tscbView.Size = new System.Drawing.Size(110, 25);
			// 
			// tsbCreate
			// 
			this.tsbCreate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbCreate.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreate.Image")));
			this.tsbCreate.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCreate.Name = "tsbCreate";
			this.tsbCreate.Size = new System.Drawing.Size(23, 22);
			this.tsbCreate.Text = "Create";
			this.tsbCreate.Click += new System.EventHandler(this.tsbCreate_Click);
			// 
			// tsbDrop
			// 
			this.tsbDrop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tsbDrop.Image = ((System.Drawing.Image)(resources.GetObject("tsbDrop.Image")));
			this.tsbDrop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbDrop.Name = "tsbDrop";
			this.tsbDrop.Size = new System.Drawing.Size(23, 22);
			this.tsbDrop.Text = "Drop";
			this.tsbDrop.Click += new System.EventHandler(this.tsbDrop_Click);
			// 
			// CacheHelperTool
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(892, 562);
			this.Controls.Add(this.dgvCache);
			this.Controls.Add(this.toolStrip2);
			this.Controls.Add(this.toolStrip4);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.statusStrip1);
			this.Name = "CacheHelperTool";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CacheHelperTool";
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvCache)).EndInit();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.toolStrip4.ResumeLayout(false);
			this.toolStrip4.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Nothing is ever added to this container, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem tsmiHelper;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.DataGridView dgvCache;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		/// <summary>
		/// Endpoints separated by '#'; every handler reads this text again on each click.
		/// </summary>
		private System.Windows.Forms.ToolStripTextBox tstbServers;
		private System.Windows.Forms.ToolStripLabel toolStripLabel2;
		private System.Windows.Forms.ToolStripTextBox tstbFilter;
		private System.Windows.Forms.ToolStripButton tsbQuery;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsbAdd;
		private System.Windows.Forms.ToolStripButton tsbSet;
		private System.Windows.Forms.ToolStripButton tsbRemove;
		private System.Windows.Forms.ToolStripButton tsbCount;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		/// <summary>
		/// A status label rather than a text box, so the session can only come from a query; Set
		/// and Remove read it back.
		/// </summary>
		private System.Windows.Forms.ToolStripStatusLabel tstbLockSession;
		private System.Windows.Forms.ToolStripButton tsbStatistics;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton tsbMemory;
		private System.Windows.Forms.ToolStrip toolStrip4;
		private System.Windows.Forms.ToolStripLabel toolStripLabel3;
		private System.Windows.Forms.ToolStripComboBox tscbRAIM;
		private System.Windows.Forms.ToolStripLabel toolStripLabel4;
		private System.Windows.Forms.ToolStripComboBox tscbEnableLockSession;
		private System.Windows.Forms.ToolStripLabel toolStripLabel5;
		/// <summary>
		/// Add and Set read this with double.Parse, so "90.5" means 90.5 seconds.
		/// </summary>
		private System.Windows.Forms.ToolStripTextBox tstbExpireSeconds;
		private System.Windows.Forms.ToolStripLabel toolStripLabel6;
		/// <summary>
		/// Index 0 is always the placeholder; after startup the items are rebuilt only by
		/// RefreshRegionCombox.
		/// </summary>
		private System.Windows.Forms.ToolStripComboBox tscbRegion;
		private System.Windows.Forms.ToolStripButton tsbCreate;
		private System.Windows.Forms.ToolStripButton tsbDrop;
		private System.Windows.Forms.ToolStripLabel toolStripLabel7;
		/// <summary>
		/// Refilled from _views on every region change.
		/// </summary>
		private System.Windows.Forms.ToolStripComboBox tscbView;
		private System.Windows.Forms.ToolStripLabel toolStripLabel8;
		private System.Windows.Forms.ToolStripTextBox tstbOrder;
		private System.Windows.Forms.ToolStripLabel toolStripLabel9;
		/// <summary>
		/// Read only when the Order text is not blank.
		/// </summary>
		private System.Windows.Forms.ToolStripTextBox tstbTop;
		private System.Windows.Forms.ToolStripLabel toolStripLabel10;
		private System.Windows.Forms.ToolStripTextBox tstbLockSeconds;
    }
}
