/*
 * Tracks nested scans over report data items. EkScans keeps every EkScanInfo ever opened in
 * FArrScanInfo, plus a per-depth array FScanNum naming the scan opened most recently at each
 * nesting depth. EnterScan appends a record and pushes its number, while ExitScan only lowers the
 * depth, so records outlive their scope and can be revisited by number. SetCurrentScan selects a
 * record by that number. GoFirst, GoNext, NotEof and the point getters then act on the selected
 * record's data item, while SetScanEntry and SetScanFooter act on the record found through the
 * depth stack. For while scans, the end test also checks the owner report's ManageResult.
 */
using System;
using BraviTo;
using AldaTec;
using System.ComponentModel;
namespace CyleTecReport
{
    /// <summary>
    /// Holds the state of one scan: its starting values, optional entry and footer positions, its
    /// data item and loop flags. Fields are protected internal so EkScans can write entry and
    /// footer data directly; only a few flags have public setters.
    /// </summary>
    public class EkScanInfo: IDisposable
    {
        protected internal CyleTec        FOwnerReport;
        /// <summary>
        /// FNumber is the 1-based index of this record in EkScans.FArrScanInfo, and FLevel is its
        /// nesting depth, 1 for the outermost scan. FScanPnt and FCmPosition keep their constructor
        /// values, while FScanEntryPnt and FEntryCmPosition start equal to them and are overwritten
        /// by SetScanEntry.
        /// </summary>
        protected internal Int32        FScanPnt,
                                        FCmPosition,
                                        FNumber,
                                        FLevel,
                                        FEntryCmPosition,
                                        FScanEntryPnt;
        protected internal bool         FIsEntry;
        /// <summary>
        /// These stay zero, and FIsFooter stays false, until SetScanFooter records a footer.
        /// </summary>
        protected internal Int32        FFooterCmPosition,
                                        FScanFooterPnt;
        protected internal bool         FIsFooter;
        protected internal EkReportDataItem     FData;
        protected internal bool         FNewPage,
                                        FNoEof,
                                        FIsCompleted,
                                        FFirstPass,
                                        FIsWhile;
        protected internal string       FWhileString;
        protected internal bool         FScanManageResult;
        protected internal bool         FBalance;
        protected internal Int32        FFullBalance;
        protected internal string       FEmptyBalanceS;
        protected internal int          FeklngId;
        [Browsable(false)]
        public Int32 CmPosition
        {
            get { return FCmPosition;           }
        }
        [Browsable(false)]
        public Int32 EntryCmPosition
        {
            get { return FEntryCmPosition;      }
        }
        [Browsable(false)]
        public bool NewPage
        {
            get { return FNewPage;              }
        }
        [Browsable(false)]
        public bool NoEof
        {
            get { return FNoEof;                }
        }
        [Browsable(false)]
        public bool IsCompleted
        {
            get { return FIsCompleted;          }
            set { FIsCompleted = value;         }
        }
        [Browsable(false)]
        public bool IsEntry
        {
            get { return FIsEntry;              }
        }
        [Browsable(false)]
        public bool IsFooter
        {
            get { return FIsFooter;             }
        }
        [Browsable(false)]
        public bool IsWhile
        {
            get { return FIsWhile;              }
        }
        [Browsable(false)]
        public string WhileString
        {
            get { return FWhileString;          }
        }
        [Browsable(false)]
        public bool ScanManageResult
        {
            get { return FScanManageResult;     }
            set { FScanManageResult = value;    }
        }
        [Browsable(false)]
        public int EkLngId
        {
            get { return FeklngId; }
        }
        [Browsable(false)]
        public bool FirstPass
        {
            get { return FFirstPass;            }
            set { FFirstPass = value;           }
        }
        [Browsable(false)]
        public bool Balance
        {
            get { return FBalance;              }
            set { FBalance = value;             }
        }
        [Browsable(false)]
        public Int32 FullBalance
        {
            get { return FFullBalance;          }
            set { FFullBalance = value;         }
        }
        [Browsable(false)]
        public string EmptyBalance
        {
            get { return FEmptyBalanceS;        }
            set { FEmptyBalanceS = value;       }
        }
        [Browsable(false)]
        public CyleTec OwnerReport { get { return FOwnerReport; } }
        [Browsable(false)]
        public Int32 Number { get { return FNumber; } }
        [Browsable(false)]
        public Int32 ScanLevel { get { return FLevel; } }
        [Browsable(false)]
        public EkReportDataItem Data { get { return FData; } }
        /// <summary>
        /// Entry values mirror the start values, so a scan without an explicit entry reports its
        /// start point through ScanEntryPnt. Of the flags not passed in, only FFirstPass starts
        /// true.
        /// </summary>
        protected internal EkScanInfo( CyleTec OwnerReport, Int32 m_pnt, Int32 m_cmpos, Int32 n,
                                       Int32 level, EkReportDataItem D, Boolean m_page,
                                       Boolean m_noeof, Boolean m_iswhile, String swh, Int32 meklngId)
        {
            this.FOwnerReport = OwnerReport;
            this.FScanPnt = m_pnt;
            this.FScanEntryPnt = m_pnt;
            this.FCmPosition = m_cmpos;
            this.FIsEntry = false;
            this.FEntryCmPosition = m_cmpos;
            this.FNewPage = m_page;
            this.FNoEof = m_noeof;
            this.FIsCompleted = false;
            this.FFirstPass = true;
            this.FIsWhile = m_iswhile;
            this.FWhileString = swh;
            this.FScanManageResult = false;
            this.FeklngId = meklngId;
            this.FBalance = false;
            this.FFullBalance = 0;
            this.FEmptyBalanceS = "";
            this.FNumber = n;
            this.FData = D;
            this.FLevel = level;
            this.FFooterCmPosition = 0;
            this.FScanFooterPnt = 0;
            this.FIsFooter = false;
        }
        #region IDisposable
        protected internal Boolean Disposed_;
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Only marks the record disposed and leaves FData untouched, so the data item stays with
        /// whoever supplied it.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.Disposed_) return;
            this.Disposed_ = true;
        }
        #endregion
        #region IDisposable Members

        public virtual void Destroy()
        {
            this.Dispose();
        }

        #endregion
    }

    public class EkScans:IDisposable
    {
        protected internal CyleTec        FOwnerReport;
        /// <summary>
        /// FScCount is the number of records in FArrScanInfo and never decreases. FScLevel is the
        /// current depth. FNum is the 1-based number of the record chosen by SetCurrentScan, or 0
        /// when none is chosen.
        /// </summary>
        protected internal 
        UInt16                          FScCount,
                                        FScLevel,
                                        FNum;
        protected internal Int32        FElsIfCount;
        /// <summary>
        /// Deepest level reached since the stack was last emptied; ExitScan resets it at depth 0.
        /// </summary>
        protected internal UInt16       FScLevelMax;
        /// <summary>
        /// FScanNum[d-1] holds the number of the scan most recently entered at depth d. It grows on
        /// demand and is dropped when the depth returns to 0.
        /// </summary>
        protected internal
        UInt16[]                        FScanNum;
        protected internal
        EkScanInfo[]                    FArrScanInfo;
        [Browsable(false)]
        public Int32 ScElsIfCount
        {
            get     { return this.FElsIfCount;    }
            set     { this.FElsIfCount = value;   }
        }
        [Browsable(false)]
        public UInt16 ScLevel       { get { return this.FScLevel; } }
        [Browsable(false)]
        public UInt16 ScCount       { get { return this.FScCount; } }
        [Browsable(false)]
        public Int32 ScanPnt        { get { return this.GetScanPnt(); } }
        [Browsable(false)]
        public Int32 ScanEntryPnt   { get { return this.GetScanEntryPnt(); }}
        [Browsable(false)]
        public Int32 CurrentScanNum
        {
            get {return this.GetCurrentScanNum();}
        }
        [Browsable(false)]
        public EkScanInfo CurrentScanInfo
        {
            get { return this.GetCurrentScanInfo(); }
        }
        [Browsable(false)]
        public EkScanInfo CurrentTopScanInfo
        {
            get { return this.GetTopScanInfo(); }
        }
        [Browsable(false)]
        public CyleTec OwnerReport { get { return this.FOwnerReport; } }
        /// <summary>
        /// Reads the depth stack rather than FNum, so it names the innermost open scan. It returns
        /// 0 at depth 0 without touching FScanNum, which ExitScan sets to null at that depth.
        /// </summary>
        protected internal Int32 GetCurrentScanNum()
        {
            Int32 m_res;
            if (this.FScLevel>0)
            {
                m_res = this.FScanNum[this.FScLevel-1];
            }
            else
            {
                m_res = 0;
            }
            return m_res;
        }
        /// <summary>
        /// Returns null when no record is selected, that is when FNum is 0.
        /// </summary>
        protected internal EkScanInfo GetCurrentScanInfo()
        {
            EkScanInfo m_res = null;
            if (this.FNum>0)
            {
                m_res = this.FArrScanInfo[this.FNum-1];
            }
            return m_res;
        }
        /// <summary>
        /// Unlike GetCurrentScanInfo, this goes through the depth stack and expects FScLevel above
        /// 0. For example, with FScanNum [1,3] at depth 2 it returns FArrScanInfo[2].
        /// </summary>
        protected internal EkScanInfo GetTopScanInfo()
        {
            return this.FArrScanInfo[this.FScanNum[this.FScLevel-1]-1];
        }
        /// <summary>
        /// Both point getters need FNum above 0 and read the record chosen by SetCurrentScan.
        /// </summary>
        protected internal Int32 GetScanPnt()
        {
            return this.FArrScanInfo[this.FNum-1].FScanPnt;
        }
        protected internal Int32 GetScanEntryPnt()
        {
            return this.FArrScanInfo[this.FNum-1].FScanEntryPnt;
        }

        public EkScans(CyleTec OwnerReport)
        {
            this.FOwnerReport = OwnerReport;
            FScCount = 0;
    	    FScLevel = 0;
            FScLevelMax = 0;
    	    FNum = 0;
    	    FElsIfCount = 0;
        }
        #region IDisposable
        protected internal Boolean Disposed_;
        #endregion
        #region IDisposable Members

        public virtual void Dispose()
        {
            // The Disposed_ flag makes repeated calls return early; otherwise each record is
            // disposed and both arrays are dropped.
            if (this.Disposed_) return;
            this.FScanNum = null;
            if ((this.FArrScanInfo!=null?this.FArrScanInfo.Length:0)>0)
            {
                foreach (EkScanInfo m_Info in this.FArrScanInfo)
                {
                    m_Info.Dispose();
                }
            }
            this.FArrScanInfo = null;
            this.Disposed_ = true;
        }
        #endregion
        #region IDisposable Members

        public virtual void Destroy()
        {
            this.Dispose();
        }

        #endregion
        /// <summary>
        /// Targets the innermost open scan through CurrentScanNum, so it must run between EnterScan
        /// and the matching ExitScan. Afterwards, ScanEntryPnt of that record reports m_pnt instead
        /// of the start point.
        /// </summary>
        public void SetScanEntry(Int32 m_cmpos, Int32 m_pnt)
        {
            EkScanInfo info1 = this.FArrScanInfo[this.CurrentScanNum-1];
            info1.FScanEntryPnt = m_pnt;
            info1.FEntryCmPosition = m_cmpos;
            info1.FIsEntry = true;
        }
        /// <summary>
        /// Uses the same depth-stack lookup as SetScanEntry and marks the record as having a
        /// footer.
        /// </summary>
        public void SetScanFooter(Int32 m_cmpos, Int32 m_pnt)
        {
            EkScanInfo m_Info = this.FArrScanInfo[this.CurrentScanNum-1];
            m_Info.FScanFooterPnt = m_pnt;
            m_Info.FFooterCmPosition = m_cmpos;
            m_Info.FIsFooter = true;
        }
        /// <summary>
        /// Entering twice gives depth 2, count 2 and FScanNum [1,2]. ExitScan followed by EnterScan
        /// then gives depth 2, count 3 and FScanNum [1,3], while record 2 stays in FArrScanInfo. A
        /// record's Number is the new count, so it is also its 1-based array position.
        /// </summary>
        public void EnterScan(Int32 m_cmpos, Int32 m_pnt, EkReportDataItem Ds, Boolean m_page,
                              Boolean m_noeof, Boolean m_iswhile, String swh, Int32 meklngId)
        {
            this.FScLevel++;
            if (this.FScLevel>this.FScLevelMax)
            {
                this.FScLevelMax = this.FScLevel;
            }
            this.FScCount++;
            // Array.Resize creates the array on first use when it is null and copies the existing
            // records on later calls.
            Array.Resize(ref this.FArrScanInfo, this.FScCount);
            this.FArrScanInfo[this.FScCount-1] = new EkScanInfo(this.OwnerReport, m_pnt,
                                                                m_cmpos, (int)this.FScCount,
                                                                this.FScLevel, Ds, m_page,
                                                                m_noeof, m_iswhile, swh, meklngId);
            // The stack grows only when the new depth exceeds its length; at a depth already seen,
            // the slot is overwritten.
            if (((this.FScLevel-1)> ((this.FScanNum!=null?this.FScanNum.Length:0)-1)))
            {
                Array.Resize(ref this.FScanNum, this.FScLevel);
            }
            this.FScanNum[this.FScLevel-1] = this.FScCount;
        }
        /// <summary>
        /// Lowers the depth without removing any record, and does nothing at depth 0. Reaching
        /// depth 0 clears the stack and the maximum. FScCount, FArrScanInfo and FNum are kept, so
        /// later scans get numbers after the earlier ones.
        /// </summary>
        public void ExitScan()
        {
            if (this.FScLevel <= 0) return;
            this.FScLevel--;
            if (this.FScLevel!=0) return;
            this.FScLevelMax = 0;
            FScanNum = null;
        }
        /// <summary>
        /// n is a record number from 1 to ScCount, or 0 to deselect. The depth is taken from that
        /// record's ScanLevel, or set to 0 when n is 0.
        /// </summary>
        public void SetCurrentScan(UInt16 n)
        {
            this.FNum = n;
            if (this.FNum>0)
            {
                this.FScLevel = (UInt16)this.FArrScanInfo[this.FNum-1].ScanLevel;
            }
            else
            {
                this.FScLevel = 0;
            }
        }
        /// <summary>
        /// While scans are not rewound, and neither are data items whose SourceType is 6; any other
        /// selected data item is moved to its first row.
        /// </summary>
        public void GoFirst()
        {
            EkScanInfo m_Info = this.FArrScanInfo[this.FNum-1];
            if (m_Info.IsWhile) return;
            if (m_Info.Data.SourceType == 6) return;
            m_Info.Data.First();
        }
        /// <summary>
        /// A while scan with no data item is left alone; any other selected scan advances its data
        /// item.
        /// </summary>
        public void GoNext()
        {
            EkScanInfo m_Info = this.FArrScanInfo[this.FNum-1];
            if (m_Info.IsWhile)
            {
                if (!m_Info.IsWhile || (m_Info.Data==null)) return;
            }
            m_Info.Data.Next();
        }
        /// <summary>
        /// For a while scan, both the owner report's ManageResult and the data check must hold; for
        /// other scans, only the data check counts. NotDataSetEof runs whatever the first result
        /// is, because it is called before the &amp;&amp;.
        /// </summary>
        public Boolean NotEof()
        {
            EkScanInfo m_Info = this.FArrScanInfo[this.FNum-1];
            Boolean m_res = true;
            if (m_Info.IsWhile)
            {
                m_res = this.LastManageResult();
            }
            Boolean m_ds = this.NotDataSetEof();
            return (m_res && m_ds);
        }
        public Boolean LastManageResult()
        {
            return this.OwnerReport.ManageResult;
        }
        /// <summary>
        /// Treats a while scan without a data item as never at end, so such a loop ends only
        /// through ManageResult.
        /// </summary>
        public Boolean NotDataSetEof()
        {
            Boolean m_res = true;
            EkScanInfo m_Info = this.FArrScanInfo[this.FNum-1];
            if (!m_Info.IsWhile || (m_Info.IsWhile && (m_Info.Data!=null)))
            {
                m_res = !m_Info.Data.Eof();
            }
            return m_res;
        }

    }

    /// <summary>
    /// Pairs a format index with an EkImageFormat value.
    /// </summary>
    public class EkImageFormatArgs
    {
        public Int32 FormatIndex;
        public EkImageFormat ImageFormat;
    }
}
