/*
 * Two event payloads that each carry a Guid. Creating a TipsConfigChangedEvent also stamps the
 * current controller configuration's EditDate with the local time.
 */
using System;

namespace TIPSSystem.Configuration
{
	public class TipsConfigChangedEvent
	{
        private Guid m_tipsId;

        public Guid TipsId
        {
            get
            {
                return m_tipsId;
            }
        }

        public TipsConfigChangedEvent( Guid tipsId)
        {
            m_tipsId = tipsId;
            // Requires TipsController.Current to be set. The tipsId argument is not used to choose
            // which configuration is stamped.
            TipsConfig tipsConfig = Hardware.TipsController.Current.Configuration;
            tipsConfig.EditDate = DateTime.Now;
        }
	}

    public class SystemTimeChangedEvent
    {
        private Guid m_sytemId;

        public Guid SystemId
        {
            get
            {
                return m_sytemId;
            }
        }

        public SystemTimeChangedEvent(Guid tipsId)
        {
            m_sytemId = tipsId;
        }
    }
}
