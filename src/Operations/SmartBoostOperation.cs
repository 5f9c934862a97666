/*
 * Keeps a quick-boost level and a graphics synchronization level in step in both directions. The
 * constructor subscribes to the LevelChanged event of the supplied wrapper and of a new
 * QuickBoostGraphicsSynchronization, and sets IsSupported only once both subscriptions are in
 * place. Each handler maps the changed side's level onto the other side and writes it only when
 * the target differs, so a no-op change is not echoed back. Dispose detaches both handlers and
 * disposes the synchronization object, while the finalizer only marks the instance disposed.
 */
namespace EasyTuneEngineService.Operations
{
    using System;
    using Norrano.EasyTune.Common.Overclock.QuickBoost;

    internal class SmartBoostOperation : IDisposable
    {
        private IQuickBoostControlWrapper m_quickBoostMgr;
        private QuickBoostGraphicsSynchronization m_graphicsSyncMgr;

        public SmartBoostOperation(IQuickBoostControlWrapper oQuickBoostOperator)
        {
            // Starting false means every early return or caught failure below leaves the operation
            // reported as unsupported.
            this.IsSupported = false;

            if (oQuickBoostOperator == null)
            {
                return;
            }

            try
            {
                // Stored before the support check, so Dispose can still reach the wrapper when
                // setup stops early.
                m_quickBoostMgr = oQuickBoostOperator;

                if (!m_quickBoostMgr.IsSupported)
                {
                    return;
                }

                // The wrapper subscription comes before the synchronization object exists, and a
                // level change arriving in between returns early on the null m_graphicsSyncMgr
                // check.
                m_quickBoostMgr.LevelChanged += new QuickBoostLevelChangedEventHandler(QuickBoostControlWrapper_LevelChanged);

                m_graphicsSyncMgr = new QuickBoostGraphicsSynchronization();
                m_graphicsSyncMgr.LevelChanged += new EventHandler(GraphicsSynchronization_LevelChanged);

                this.IsSupported = true;
            }
            catch
            {
                this.IsSupported = false;
            }

        }

        ~SmartBoostOperation()
        {
            // Passing false skips the managed cleanup, because the wrapper and synchronization
            // object may already be finalized; only the disposed flag is set.
            this.Dispose(false);
        }

        public bool IsSupported { get; protected set; }

        public bool IsDisposed { get; protected set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are no-ops once IsDisposed is set.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (m_quickBoostMgr != null)
                    {
                        // A new delegate instance still removes the original subscription, because
                        // delegates compare equal by target and method.
                        m_quickBoostMgr.LevelChanged -= new QuickBoostLevelChangedEventHandler(QuickBoostControlWrapper_LevelChanged);
                    }
                    if (m_graphicsSyncMgr != null)
                    {
                        m_graphicsSyncMgr.LevelChanged -= new EventHandler(GraphicsSynchronization_LevelChanged);
                        m_graphicsSyncMgr.Dispose();
                    }
                }
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Maps Normal to Normal, Silent to Silent, and Turbo, Turbo_Profile1 and Boost to
        /// AutoTune; any other level is ignored. For example, a change to Turbo writes AutoTune
        /// unless AutoTune is already current.
        /// </summary>
        private void QuickBoostControlWrapper_LevelChanged(object sender, QuickBoostLevelChangedEventArgs e)
        {
            QuickBoostGraphicsLevels oCurGraLevel = QuickBoostGraphicsLevels.Unknown;
            QuickBoostGraphicsLevels oNextGraLevel = QuickBoostGraphicsLevels.Unknown;

            if (m_graphicsSyncMgr == null)
            {
                return;
            }

            if (e.NewLevel == QuickBoostLevels.Unknown)
            {
                return;
            }

            switch (e.NewLevel)
            {
                case QuickBoostLevels.Normal:
                    oNextGraLevel = QuickBoostGraphicsLevels.Normal;
                    break;
                case QuickBoostLevels.Silent:
                    oNextGraLevel = QuickBoostGraphicsLevels.Silent;
                    break;
                case QuickBoostLevels.Turbo:
                case QuickBoostLevels.Turbo_Profile1:
                case QuickBoostLevels.Boost:
                    oNextGraLevel = QuickBoostGraphicsLevels.AutoTune;
                    break;
                default:
                    oNextGraLevel = QuickBoostGraphicsLevels.Unknown;
                    break;
            }

            if (oNextGraLevel == QuickBoostGraphicsLevels.Unknown)
            {
                return;
            }

            // Comparing with the current graphics level avoids a redundant write and any event
            // that write could raise.
            m_graphicsSyncMgr.Read(out oCurGraLevel);

            if (oCurGraLevel == oNextGraLevel)
            {
                return;
            }

            if (m_graphicsSyncMgr != null)
            {
                m_graphicsSyncMgr.Write(oNextGraLevel);
            }
        }

        /// <summary>
        /// Reverse direction. AutoTune always maps to Boost, so if a Turbo change writes AutoTune
        /// and that write raises this event, the current level Turbo differs from Boost and Boost
        /// is requested.
        /// </summary>
        private void GraphicsSynchronization_LevelChanged(object sender, EventArgs e)
        {
            QuickBoostGraphicsSynchronization oGraSyn = null;

            QuickBoostLevels oCurSblLevel = QuickBoostLevels.Unknown;
            QuickBoostLevels NextLevel = QuickBoostLevels.Unknown;
            QuickBoostGraphicsLevels oNextGraLevel = QuickBoostGraphicsLevels.Unknown;

            // The level is read from the sender, so events from any other sender type are ignored.
            oGraSyn = sender as QuickBoostGraphicsSynchronization;

            if (oGraSyn == null)
            {
                return;
            }

            oGraSyn.Read(out oNextGraLevel);

            if (oNextGraLevel == QuickBoostGraphicsLevels.Unknown)
            {
                return;
            }

            if (m_quickBoostMgr == null)
            {
                return;
            }

            oCurSblLevel = m_quickBoostMgr.CurrentLevel;

            switch (oNextGraLevel)
            {
                case QuickBoostGraphicsLevels.Normal:
                    if (oCurSblLevel != QuickBoostLevels.Normal)
                    {
                        NextLevel = QuickBoostLevels.Normal;
                    }
                    break;
                case QuickBoostGraphicsLevels.Silent:
                    if (oCurSblLevel != QuickBoostLevels.Silent)
                    {
                        NextLevel = QuickBoostLevels.Silent;
                    }
                    break;
                case QuickBoostGraphicsLevels.AutoTune:
                    if (oCurSblLevel != QuickBoostLevels.Boost)
                    {
                        NextLevel = QuickBoostLevels.Boost;
                    }
                    break;
                default:
                    NextLevel = QuickBoostLevels.Unknown;
                    break;
            }

            // NextLevel also stays Unknown when the current level already matches the target,
            // which ends the exchange.
            if (NextLevel == QuickBoostLevels.Unknown)
            {
                return;
            }

            // RealTimeOverclock chooses which setter applies the level.
            if (m_quickBoostMgr.RealTimeOverclock)
            {
                m_quickBoostMgr.SetLevel_RealTime(NextLevel);
            }
            else
            {
                m_quickBoostMgr.SetLevel(NextLevel);
            }
        }

    }
}
