/*
 * Compiles an RTF report template into an intermediate stream of typed items, then replays that
 * stream to produce the finished report. PutField resets its shared state, loads the template into
 * PFile and rejects it unless it starts with "{\rtf". It walks the template's report fields,
 * classifies each with fldnum and hands it to a Process handler or a CmSave call that records it
 * in the compiled stream. In the run phase, items are read back until id -10000 and their output
 * is written to a temporary stream. Scan loops repeat by moving CmStream.Position back to the
 * scan's entry item and Pnt back to ScanEntryPnt. Header tables are marked in OutTab, so the final
 * copy can insert regenerated font, color, style, docinfo and list tables between the copied
 * segments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AldaTec;
using BraviTo;

namespace CyleTecReport
{
	#region class CyleTec
	public partial class CyleTec : EkBaseRTFReport
	{
		#region RTF BACKEND: big procedures 
		#region field processing
		/// <summary>
		/// PutField template compilation procedure
		/// </summary>
		protected internal virtual void PutField()
		{
			// var
			int Id, ScIfIndex;
			// Scan/if index filled by the Cm read methods and passed to Scs.SetCurrentScan to
			// select which scan or conditional entry is current.
			ushort ScIfPos;
			string ScIfExpName, BoolExpression, RawField, Level;
			EkFieldFormat FieldFormat;
			string RtfOut;
			// Filled by CmReadIfItem and compared with Scs.LastManageResult() to decide whether an
			// if block is written or skipped.
			bool ElseFlag, IfFirstPass;
			int i;
			int j;

			// initialization
			DocColorTable = null;
			// Shared per-run state is reset up front, and again in the finally block, so the same
			// instance can run PutField repeatedly.
			DocColorCount = 0;

			// close Outf if necessary
			SetOutfToNil();
			RTFFont = null;
			IsFontTable = false;
			RTFColor = null;
			IsColorTable = false;
			RTFStyle = null;
			IsStyle = false;
			RTFDocInfo = null;
			IsDocInfo = false;
			IsListTable = false;
			IsListOverrideTable = false;
			LastBoundaryPnt = -1;

			KwdPnt = -1;

			// clear OutTab
			OutTab = null;

			// init
			ScIfPos = 0;
			// Passed by ref to the if, elsif, else and endif handlers, so state set by one
			// conditional field is seen by the next one in the compile loop.
			ScIfExpName = "";
			ScIfIndex = 0;
			ElseFlag = false;
			try
			{
				// load default fonttable
				RTFFont = new EkFontStringList();
				// load default colortable
				RTFColor = new EkColorStringList();
				// create stylesheet
				RTFStyle = new System.Collections.ArrayList();
				// create docinfo
				RTFDocInfo = new System.Collections.ArrayList();
				// Create Listtable
				RTFListTable = new CyleTecListTable();

				// Filled for each field by CutRtString and then rewritten by fldnum and the
				// Process handlers.
				Level = "";
				RtfOut = "";

				// read file
				PrintRTI("--------- Read template ---------\r\n");
				// The template must be in PFile before the signature test, which reads its first
				// five entries.
				ReadFileBody();
				// check template rtf signature
				if ((chr(PFile[0]) != '{') || (chr(PFile[1]) != '\\') || (chr(PFile[2]) != 'r') || (chr(PFile[3]) != 't') || (chr(PFile[4]) != 'f'))
				{
					// The template buffer is freed here only when it was not already loaded
					// beforehand; the finally block applies the same TmLoaded rule.
					if (!(TmLoaded))
						FreePFile();
					throw new Exception("Template is not RTF file.");
				}

				// delete destination file
				if (File.Exists(OutFile))
					File.Delete(OutFile);
				// compile template
				PrintRTI("--------- Compile template ---------\r\n");
				// The compiled stream is created and opened with a leading block item before any
				// field is saved, so the run phase always starts from a block.
				CreateCmStream();
				// fill first block item
				CmSaveBegin();
				// fill unicode skip count
				UnicodeSkipCount = 1;
				// clear UC stack
				UcStack.Clear();

				// One pass per report field: the raw field is split into Level and RtfOut, and
				// fldnum returns the field type and fills FieldFormat.
				while (!(FileEof()))
				{
					RawField = GetNextReportField();
					PrintRTI("testf=" + RawField);
					CutRtString(RawField, ref Level, ref RtfOut);
					// A fresh format for each field keeps the formatting of one field from
					// carrying over to the next.
					FieldFormat = new EkFieldFormat(0, 0, 0, 0, 0);
					FieldFormat.FmtNumber = 0;
					Id = fldnum(ref Level, ref FieldFormat);
					PrintRTI("Type = " + Convert.ToString(Id) + " Field = " + Level + " Scan level = " + Convert.ToString(Scs.ScLevel) + "\r\n");

					// Ids with no case here add nothing to the compiled stream.
					switch (Id)
					{
						// elseif scan
						case (int)EFunctions.vcif_INIT_ELSIF:
							ProcessElsIfDefinition(ref Level, ref RtfOut, ref ScIfExpName, ref ScIfIndex);
							break; // elsif
						// else scan
						case (int)EFunctions.vcif_INIT_ELSE:
							ProcessElseDefinition(ref Level, ref RtfOut, ref ScIfExpName, ref ScIfIndex);
							break; // else
						// endif scan
						case (int)EFunctions.vcif_INIT_IFEND:
							ProcessEndIfDefinition(ref Level, ref RtfOut, ref ScIfExpName, ref ScIfIndex);
							break; // endif
						// if scan
						case (int)EFunctions.vcif_INIT_IF:
							ProcessIfDefinition(ref Level, ref RtfOut, ref ScIfExpName, ref ScIfIndex);
							break; // if
						// expression
						case (int)EFunctions.udfrEHint:
							ProcessExpression(ref Level, ref RtfOut, ref FieldFormat);
							break;
						// scanwhile
						case (int)EFunctions.vcif_INIT_SCANFOOTER:
						case (int)EFunctions.vcif_INIT_SCANENTRY:
						// scan
						case (int)EFunctions.vcif_INIT_SCANEND:
						case (int)EFunctions.vcif_INIT_SCAN:
							// All four scan-related ids go to one handler, which receives Id to
							// tell scan, scan entry, scan footer and end scan apart.
							ProcessScanDefinition(Id, ref Level, ref RtfOut, ref ScIfExpName, ref ScIfIndex);
							break; // scan / scanwhile
						// tablestart
						case (int)EFunctions.udfrENoName:
							// A table start is stored as a plain block item.
							CmSaveBlocItem(); // Tablestart
							break;
						// pict + fld
						case (int)EFunctions.udfrCID:
						case (int)EFunctions.udfrnDataField:
							// Picture and data fields keep their own Id in the saved item;
							// variables below are saved with id 0.
							CmSaveField(Id, ProcessField(Id, ref Level, ref RtfOut, ref RawField, ref FieldFormat));
							break;
						// var
						case (int)EFunctions.udfrTEkReportVariable:
							CmSaveField(0, ProcessVar(ref Level, ref RtfOut, ref RawField, ref FieldFormat));
							break;
						// udf
						case (int)EFunctions.udfrTUDF:
							ProcessUDF(ref Level, ref Level, ref RtfOut, ref FieldFormat);
							break;
						// icase toupper tolower fieldenum
						case (int)EFunctions.udfrCINT:
						case (int)EFunctions.udfrCSTR:
						case (int)EFunctions.udfrCDOUBLE:
						case (int)EFunctions.udfrCANY:
							CmSaveField(Id, ProcessConst(Id, ref Level, ref RtfOut, ref RawField, ref FieldFormat));
							break;
					} // switch
				}
				// end of source rtf file

				// write final data to cm stream
				CmSaveEnd();

				// Only the innermost open construct is checked: an unclosed scan or an unclosed
				// conditional at the end of the template aborts before anything is run.
				if (Scs.ScLevel > 0)
				{
					if (Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScan || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScanEntry || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngScanFooter)
						throw new Exception("Nesting error - endscan expected, but end of document found");
					if (Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngIf || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngElse || Scs.CurrentTopScanInfo.EkLngId == EkRules.eklngElsIf)
						throw new Exception("Endif expected, but end of document found");
				}

				// run report
				PrintRTI("--------- Run Report ---------\r\n");
				// From here on, output goes to a temporary stream. The real output receives it
				// only at the end, once the header tables can be regenerated.
				InTable = false;
				CreateTmpStream();
				SetOutfToTmp();

				Level = "";
				BoolExpression = "";

				// read first item
				Pnt = 0;
				// Replay starts at template offset 0 and at the start of the compiled stream.
				SeekToBeginCmStream();
				PrintRTI("Before While Position = " + Convert.ToString(CmStream.Position) + " CmSkip = " + Convert.ToString(CmSkip) + " CmLastID = " + Convert.ToString(CmLastId) + "\r\n");

				// -10000: end of compiled stream
				while (CmLastId != -10000)
				{
					// Reads the next item header, which sets CmLastId and CmSkip. Negative ids are
					// structure items, and ids 0 to 5 are values.
					CmReadItemInfo();
					PrintRTI("Inside while Position = " + Convert.ToString(CmStream.Position) + " CmSkip = " + Convert.ToString(CmSkip) + " CmLastID = " + Convert.ToString(CmLastId) + "\r\n");
					switch (CmLastId)
					{
						// list override table
						case -29:
							CmReadListOverrideTable();
							// Each header table is read into memory, and its place in the output
							// is recorded in OutTab under the same id for the final copy.
							SaveToOutTable(-29);
							break;
						// listtable
						case -28:
							CmReadListTable();
							SaveToOutTable(-28);
							break;
						// docinfo
						case -20:
							PrintRTI("-20 DocInfo\r\n");
							CmReadDocInfo();
							SaveToOutTable(-20);
							break;
						// stylesheet
						case -19:
							PrintRTI("-19 StyleSheet\r\n");
							CmReadStyleSheet();
							SaveToOutTable(-19);
							break;
						// colortable
						case -18:
							PrintRTI("-18 ColorTable\r\n");
							CmReadColorTable();
							SaveToOutTable(-18);
							break;
						// fonttable
						case -17:
							PrintRTI("-17 FontTable\r\n");
							CmReadFontTable();
							SaveToOutTable(-17);
							break;
						// raw
						case -16:
							PrintRTI("[-16]");
							OutRaw();
							break;
						// udf
						case -13:
							PrintRTI("[-13 UDF]");
							OutUDF();
							break;
						// bal bloc
						case -10:
							PrintRTI("[-10]");
							CmReadBalancedBlocItem();
							// Copies Pnt - CmLastPnt template entries starting at CmLastPnt - 1;
							// for example, CmLastPnt 101 and Pnt 150 copy 49 entries starting at
							// index 100.
							wrBlock(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
							break;
						// emb tbl end
						case -7:
							PrintRTI("[-7 EndTableRow]");
							CmReadTableEnd();
							// InTable marks whether output is inside an embedded table row; it is
							// cleared again in the finally block.
							InTable = false;
							break;
						// emb tbl begin
						case -6:
							PrintRTI("[-7 BeginTableRow]");
							CmReadTableBegin();
							InTable = true;
							break;
						// bloc
						case -5:
							PrintRTI("[-5]");
							CmReadBlocItem();
							wrBlock(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
							break;
						// scanentry
						case -11:
							PrintRTI("-11 ScanEntry\r\n");
							// Writes the scan entry's level and expression text, then makes its
							// scan current.
							CmReadScanEntryItem(ref Level, ref BoolExpression, ref ScIfPos);
							wr(Level);
							wr(BoolExpression);
							Scs.SetCurrentScan(ScIfPos);
							break;
						// scanskip
						case -22:
							PrintRTI("-22 Skip scan dataset\r\n");
							// Advances the current scan's dataset by one record unless it is at
							// its end; for a while-scan, ManageResult is then set false.
							CmReadScanSkipItem(ref ScIfPos);
							Scs.SetCurrentScan(ScIfPos);
							if (Scs.NotDataSetEof())
								Scs.GoNext();

							if (Scs.CurrentScanInfo.IsWhile)
								ManageResult = false;
							break;
						// endif
						case -24:
							PrintRTI("-24 ENDIF\r\n");
							ScIfPos = 0;
							// Restores ManageResult from the value the matching if stored in
							// ScanManageResult, and marks the conditional completed.
							CmReadEndIfItem(ref Level, ref BoolExpression, ref ScIfPos);
							Scs.SetCurrentScan(ScIfPos);
							Scs.CurrentScanInfo.FirstPass = false;
							wr(Level);
							wr(BoolExpression);
							Scs.CurrentScanInfo.IsCompleted = true;
							ManageResult = Scs.CurrentScanInfo.ScanManageResult;
							break;
						// scanfooter, endscan
						case -12:
						case -4:
							{
								PrintRTI("-12 -4 ScanFooter or EndScan\r\n");
								ScIfPos = 0;
								if (CmLastId == -4)
									CmReadEndScanItem(ref Level, ref BoolExpression, ref ScIfPos);
								else
									CmReadScanFooterItem(ref Level, ref BoolExpression, ref ScIfPos);
								// scanfooterend
								Scs.SetCurrentScan(ScIfPos);
								Scs.CurrentScanInfo.FirstPass = false;
								wr(Level);
								// user OnScanRecord event
								if (Scs.NotEof() && !Scs.CurrentScanInfo.IsCompleted && get_OnScanRecord() != null)
								{
									PrintRTI("Call OnScanRecord\r\n");
									get_OnScanRecord()(Scs.CurrentScanInfo);
								}
								// While records remain and the scan is not completed, the body is
								// replayed. Braces are rebalanced, the compiled stream is rewound
								// to the entry item and re-read for its expression, and Pnt jumps
								// back to the scan body.
								if (Scs.NotEof() && !Scs.CurrentScanInfo.IsCompleted)
								{
									PrintRTI("Scs.NotEof\r\n");
									// A negative FullBalance writes that many "{" and a positive
									// one writes that many "}"; for example, -2 writes "{{" and 3
									// writes "}}}".
									for (i = Scs.CurrentScanInfo.FullBalance; i <= -1; i++)
										wr("{");
									for (i = 1; i <= Scs.CurrentScanInfo.FullBalance; i++)
										wr("}");

									// back to scan item
									CmStream.Position = Scs.CurrentScanInfo.EntryCmPosition;
									// The entry item is read again here, so the switch below sees
									// the id of the scan, scan-while or scan-entry item that
									// opened the loop.
									CmReadItemInfo();
									// scanwhile, scanentry, scan
									switch (CmLastId)
									{
										case -21:
											CmReadScanWhileItem(ref Level, ref BoolExpression, ref ScIfPos);
											break;
										case -11:
											CmReadScanEntryItem(ref Level, ref BoolExpression, ref ScIfPos);
											break;
										case -3:
											CmReadScanItem(ref Level, ref BoolExpression, ref ScIfPos);
											break;
									}
									// make back offset
									Pnt = Scs.ScanEntryPnt;
									wr(BoolExpression);

									// With NewPage set, each repeated record starts on a new RTF
									// page.
									if (Scs.CurrentScanInfo.NewPage)
										wr("\\page ");
								}
								else
								{
									// End of data: the closing expression is written and FirstPass
									// is set true for the next time this scan is entered.
									// OnScanEof fires only once, because IsCompleted is set right
									// after it.
									PrintRTI("Eof in ScanFooter or EndScan\r\n");
									wr(BoolExpression);
									Scs.CurrentScanInfo.FirstPass = true;
									if (!Scs.CurrentScanInfo.IsCompleted)
									{
										if (get_OnScanEof() != null)
										{
											get_OnScanEof()(Scs.CurrentScanInfo);
										}
										Scs.CurrentScanInfo.IsCompleted = true;
									}
								}
								break;
							}
						// if
						case -23:
							PrintRTI("[-23 IF]");
							ScIfPos = 0;
							// Fills Level, the expression, the scan/if index and ElseFlag for this
							// conditional.
							CmReadIfItem(ref Level, ref BoolExpression, ref ScIfPos, ref ElseFlag);
							wr(Level);
							// FirstPass is read before SetCurrentScan switches CurrentScanInfo to
							// the conditional's entry. Inside a scan the conditional inherits the
							// enclosing scan's value; at top level it is true.
							if (Scs.ScLevel > 0)
								IfFirstPass = Scs.CurrentScanInfo.FirstPass;
							else
								IfFirstPass = true;
							Scs.SetCurrentScan(ScIfPos);
							Scs.CurrentScanInfo.FirstPass = IfFirstPass;
							
							// Balance is counted only while the entry's Balance flag is false.
							if (!(Scs.CurrentScanInfo.Balance))
								CountIfBalance(ref Level, ref BoolExpression, ref ScIfPos, ref ElseFlag);
							// Stored so the matching endif (-24) can restore ManageResult.
							Scs.CurrentScanInfo.ScanManageResult = Scs.LastManageResult();

							// Skip if block
							if (ElseFlag == Scs.LastManageResult())
							{
								// The block is skipped when ElseFlag equals the evaluated result.
								// For example, ElseFlag false with a false result skips, and
								// ElseFlag true with a true result also skips.
								SkipIfBlock(ref Level, ref BoolExpression, ref ScIfPos, ref ElseFlag);
								Scs.CurrentScanInfo.IsCompleted = true;
							}
							else
							{
								wr(BoolExpression);
								Scs.CurrentScanInfo.IsCompleted = false;
							}
							break;
						// scan, scanwhile
						case -3:
						case -21:
							{
								PrintRTI("-3 -21 Scan or ScanWhile\r\n");
								ScIfPos = 0;
								if (CmLastId == -3)
									CmReadScanItem(ref Level, ref BoolExpression, ref ScIfPos);
								else
									CmReadScanWhileItem(ref Level, ref BoolExpression, ref ScIfPos);
								// scan
								wr(Level);
								// A scan or scan-while always starts its current entry with
								// FirstPass true.
								Scs.SetCurrentScan(ScIfPos);
								Scs.CurrentScanInfo.FirstPass = true;
								if (!(Scs.CurrentScanInfo.Balance))
								{
									CountScanBalance(ref Level, ref BoolExpression, ref ScIfPos, ref ElseFlag);
								}
								// user event before open
								if (get_OnScanBefore() != null)
								{
									// OnScanBefore runs before the end-of-data test and before
									// GoFirst.
									get_OnScanBefore()(Scs.CurrentScanInfo);
								}

								// With NoEof set and no records, the whole scan block is skipped
								// and OnScanEof fires. Otherwise the opening expression is
								// written, the dataset moves to its first record and OnScanRecord
								// fires for it.
								if (Scs.CurrentScanInfo.NoEof && !Scs.NotEof())
								{
									SkipScanBlock(ref Level, ref BoolExpression, ref ScIfPos, ref ElseFlag);
									// user event eof
									if (get_OnScanEof() != null)
									{
										get_OnScanEof()(Scs.CurrentScanInfo);
									}
									Scs.CurrentScanInfo.IsCompleted = true;
								}
								else
								{
									wr(BoolExpression);
									// scangoFirst
									Scs.GoFirst();
									Scs.CurrentScanInfo.IsCompleted = false;

									if (get_OnScanRecord() != null)
									{
										get_OnScanRecord()(Scs.CurrentScanInfo);
									}
								}
								break;
							}
						// field
						case -2:
						case -1:
							PrintRTI("[-2 -1 Field]\r\n");
							// Field ids -1 and -2 are both written by OutAnyField.
							OutAnyField();
							PrintRTI("After OutAnyField Position = " + Convert.ToString(CmStream.Position) + " CmSkip = " + Convert.ToString(CmSkip) + "\r\n");
							break;
						// read var
						case 0:
							PrintRTI("[0 Var]");
							OutVar();
							break;
						// udf
						case 1:
							// Id 1 is only logged; nothing is read or skipped in the compiled
							// stream for it.
							PrintRTI("\r\n[1 This is an error]\r\n");
							break;
						// read const
						case 2:
						case 3:
						case 4:
						case 5:
							PrintRTI("[Const]");
							OutConst(CmLastId);
							break;
						default:
							// advance pointer
							CmStream.Position += CmSkip;
							break;
					} // switch
				} // while

				PrintRTI("[End Template]\r\n");
				// Id 0 closes the last segment, so output after the final header table is also
				// recorded in OutTab.
				SaveToOutTable(0);
				// Output is switched from the temporary stream to the final target, and both
				// streams are rewound for the copy.
				SetOutf();
				Outf.Seek(0L, SeekOrigin.Begin);
				TmpStream.Seek(0L, SeekOrigin.Begin);
				// write output
				if (OutTab.Length > 0)
				{
					// Each record copies n2 - n1 bytes of temporary output and then emits the
					// table for its id. For example, n1 100 and n2 250 copy 150 bytes; a zero or
					// negative difference copies nothing.
					foreach (EkOutTabRec Tab in OutTab)
					{
						if (Tab.n2 - Tab.n1 > 0)
						{
							AldaTec.AldaTec.CopyStream(TmpStream, Outf, Tab.n2 - Tab.n1);
						}
						switch (Tab.id)
						{
							case -29:
								OutListOverrideTable();
								break;
							case -28:
								OutListTable();
								break;
							case -20:
								CreateString();
								break;
							case -19:
								OutStyle();
								// If list processing is on and the template had no list tables,
								// new lists are emitted right after the stylesheet.
								if (eoProcessLists)
								{
									if (!(IsListTable))
									{
										if (RTFListTable.ListNew.Count > 0)
											OutListTable();
									}
									if (!(IsListOverrideTable))
									{
										if (RTFListTable.ListOverrideNew.Count > 0)
											OutListOverrideTable();
									}
								}
								break;
							case -18:
								OutColorTable();
								break;
							case -17:
								OutFontTable();
								// insert colortable after fonttable if necessary
								if (!(IsColorTable))
                                {
                                    if (RTFColor.Count > 0)
                                        OutColorTable();
								}
								// insert listtable after fonttable, if necessary
								if (eoProcessLists)
								{
									// List tables go after the font table only when there is no
									// stylesheet; otherwise the -19 case emits them.
									if (!(IsStyle))
									{
										if (!(IsListTable))
										{
											if (RTFListTable.ListNew.Count > 0)
												OutListTable();
										}
										if (!(IsListOverrideTable))
										{
											if (RTFListTable.ListOverrideNew.Count > 0)
												OutListOverrideTable();
										}
									}
								}
								break;
						}
					} // foreach

				}
				else
				{
					AldaTec.AldaTec.CopyStream(TmpStream, Outf, 0);
				}

				PrintRTI("[End write to stream]\r\n");
			}
			finally
			{
				// destroy color table
				for (j = 0; j <= (DocColorCount - 1); j++)
				{
					// Releases every color entry and then the table itself, whether the run
					// succeeded or threw.
					DocColorTable[j] = null;
				}
				DocColorTable = null;
				DocColorCount = 0;

				// destroy Scs
				if (Scs != null)
					Scs.Dispose();
				// destroy temporary files and stream
				try
				{
					// Errors while freeing the temporary stream are swallowed so the remaining
					// cleanup still runs.
					FreeTmpStream();
				}
				catch
				{
				}
				FreeOutf();
				FreeCmStream();

				// free template
				if (!(TmLoaded))
					FreePFile();

				// free data base and tables
				if (RTFFont != null)
				{
					RTFFont = null;
					IsFontTable = false;
				}
				if (RTFColor != null)
				{
					RTFColor = null;
					IsColorTable = false;
				}
				if (RTFStyle != null)
				{
					RTFStyle = null;
					IsStyle = false;
				}
				if (RTFDocInfo != null)
				{
					RTFDocInfo = null;
					IsDocInfo = false;
				}
				if (RTFListTable != null)
				{
					// The list table is disposed, not just dropped, unlike the other tables.
					RTFListTable.Dispose();
					RTFListTable = null;
					IsListTable = false;
				}

				if (OutTab != null)
				{
					OutTab = null;
				}

				InTable = false;
				IsExecute = false;
				PrintRTI("[Stop RTI]\r\n");
				// Execution flags are cleared before run-time info logging stops.
				StopRTInfo();
			} // finally
		}

		#endregion
		#endregion
		#region RTF BACKEND: events
		/// <summary>
		/// Set the field OnScanBefore
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnScanBefore(EkOnScanBefore Value)
		{
			FOnScanBefore = Value;
		}
		/// <summary>
		/// Get the field OnScanBefore
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkOnScanBefore get_OnScanBefore()
		{
			return FOnScanBefore;
		}
		/// <summary>
		/// Delegate to EkOnScanBefore
		/// </summary>
		public event EkOnScanBefore OnScanBefore
		{
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Adding a handler replaces the stored delegate, so only one handler is kept.
				// Removing clears it only when the same delegate is passed.
				set_OnScanBefore(value);
			}
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnScanBefore() == value)
				{
					set_OnScanBefore(null);
				}
			}
		}

		/// <summary>
		/// Set the field OnScanRecord
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnScanRecord(EkOnScanRecord Value)
		{
			FOnScanRecord = Value;
		}
		/// <summary>
		/// Get the field OnScanRecord
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkOnScanRecord get_OnScanRecord()
		{
			return FOnScanRecord;
		}
		/// <summary>
		/// Delegate to EkOnScanRecord
		/// </summary>
		public event EkOnScanRecord OnScanRecord
		{
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Same single-handler rule: add replaces, and remove clears only a matching
				// delegate.
				set_OnScanRecord(value);
			}
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnScanRecord() == value)
				{
					set_OnScanRecord(null);
				}
			}
		}

		/// <summary>
		/// Set the field OnScanEof
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnScanEof(EkOnScanEof Value)
		{
			FOnScanEof = Value;
		}
		/// <summary>
		/// Get the field OnScanEof
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkOnScanEof get_OnScanEof()
		{
			return FOnScanEof;
		}
		/// <summary>
		/// Delegate to OnScanEof
		/// </summary>
		public event EkOnScanEof OnScanEof
		{
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Same single-handler rule: add replaces, and remove clears only a matching
				// delegate.
				set_OnScanEof(value);
			}
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnScanEof() == value)
				{
					set_OnScanEof(null);
				}
			}
		}

		/// <summary>
		/// Set the field OnImageFormat
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnImageFormat(EkOnImageFormat Value)
		{
			FOnImageFormat = Value;
		}
		/// <summary>
		/// Get the field OnImageFormat
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public EkOnImageFormat get_OnImageFormat()
		{
			return FOnImageFormat;
		}
		/// <summary>
		/// Delegate to OnImageFormat
		/// </summary>
		public event EkOnImageFormat OnImageFormat
		{
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Same single-handler rule: add replaces, and remove clears only a matching
				// delegate.
				set_OnImageFormat(value);
			}
			// synchronize access
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnImageFormat() == value)
				{
					set_OnImageFormat(null);
				}
			}
		}
		#endregion
		#region CyleTec Execution results
		[Browsable(false)]
		public bool ExecuteSuccessful
		{
			get
			{
				// Reflects the last Execute, ExecuteOpen or ExecuteStream call; each resets it to
				// true before running.
				return FExecuteSuccessful;
			}
		}
		[Browsable(false)]
		public string LastErrMsg
		{
			get
			{
				return FLastErrMsg;
			}
		}
		#endregion
		#region CyleTec creation/free/execution

		public CyleTec() : base() { CommonCreate(); }

		public CyleTec(System.ComponentModel.IContainer Container) : base(Container)
		{
			CommonCreate();
		}

		public override void Destroy()
		{
			// Repeated calls return early after the first one sets Disposed_.
			if (Disposed_)
				return;
			// Parent procedure call
			base.Destroy();
			Disposed_ = true;
		}

		public virtual void Execute()
		{
			UseStream = false;
			// Results are reset before the run. On failure the message is stored and the exception
			// is rethrown, and OnFinished is not raised.
			FExecuteSuccessful = true;
			FLastErrMsg = "No errors.";
			// try and catch incapsulation
			try
			{
				ExecReport();
				if (get_OnFinished() != null)
					get_OnFinished()(this, new EventArgs());
			}
			catch (Exception e)
			{
				FExecuteSuccessful = false;
				FLastErrMsg = e.Message;
				throw e;
			}
		}

		public virtual void ExecuteOpen(ProcessWindowStyle ShowCmd)
		{
			UseStream = false;
			FExecuteSuccessful = true;
			FLastErrMsg = "No errors.";
			// try and catch incapsulation
			try
			{
				ExecReport();
				// open file in associated app
				Process proc = new Process();
				ProcessStartInfo Inf = proc.StartInfo;
				Inf.FileName = OutFile;
				Inf.UseShellExecute = true;
				Inf.WindowStyle = ShowCmd;
				Inf.Verb = "open";
				try
				{
					proc.Start();
				}
				catch(System.ComponentModel.Win32Exception w32e)				
				{
					throw new Exception("Failed to open report results. Error message: " + w32e.Message);
				}
				proc.Dispose();
				if (get_OnFinished() != null)
					get_OnFinished()(this, new EventArgs());
			}
			catch (Exception e)
			{
				FExecuteSuccessful = false;
				FLastErrMsg = e.Message;
				throw e;
			}
		}

		public virtual void ExecuteOpen()
		{
			ExecuteOpen(ProcessWindowStyle.Normal); // swNormal
		}
		/// <summary>
		/// ExecuteStream
		/// </summary>
		public virtual void ExecuteStream(Stream OutStream)
		{
			// UseStream is true only while ExecReport runs and is cleared on both the success and
			// failure paths.
			OutputUserStream = OutStream;
			UseStream = true;
			FExecuteSuccessful = true;
			FLastErrMsg = "No errors.";
			// try and catch incapsulation
			try
			{
				ExecReport();
				UseStream = false;
				if (get_OnFinished() != null)
					get_OnFinished()(this, new EventArgs());
			}
			catch (Exception e)
			{
				UseStream = false;
				FExecuteSuccessful = false;
				FLastErrMsg = e.Message;
				throw e;
			}
		}
		#endregion
		#region Enumerations
		internal enum EmfToWmfBitsFlags : byte
		{
			EmfToWmfBitsFlagsDefault = 0x00000000,
			EmfToWmfBitsFlagsEmbedEmf = 0x00000001,
			EmfToWmfBitsFlagsIncludePlaceable = 0x00000002,
			EmfToWmfBitsFlagsNoXORClip = 0x00000004,
		}
		#endregion
	}
	#endregion
}
