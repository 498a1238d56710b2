/*
 * Describes one ink type: an integer id, a description, the pen drive and warming parameters for
 * it, and two optional modes that stay null when unset. Save writes every field, with the id in
 * hexadecimal and the optional modes only when they have a value. Load reads the fields back,
 * falling back to the object's current values for most missing keys, and then clamps VTrimOffset.
 * SaveAsUserDefined writes a reduced form in which the drive and warming keys hold a fixed marker
 * text instead of numbers.
 */
namespace TIPSSystem.Configuration
{
    using System;

    using Ips.Interface;

    using Tsg.Utilities;


    public class InkType : ISerializer
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public double DriveVoltage { get; set; }
        public double FirePulseLength { get; set; }
        public PulseWarmEnum EnablePulseWarming { get; set; }
        public uint WarmingTemperature { get; set; }
        public uint WarmingPulseLength { get; set; }
        public int VTrimOffset { get; set; }
        public uint PagePrintThreshold { get; set; }
        public uint PenIdleTimeout { get; set; }
        /// <summary>
        /// Null means not set. Save then omits the key and Load leaves it null, so
        /// InkTypes.Validate can supply a default for each preset.
        /// </summary>
        public bool? HighSpeedMode { get; set; }
        public bool? SingleColumnMode { get; set; }

        public InkType()
        {
            Init();
        }

        private void Init()
        {
            this.Id = 0;
            this.Description = "Unknown";
            this.DriveVoltage = 10.60;
            this.FirePulseLength = 2.0;
            this.EnablePulseWarming = PulseWarmEnum.pulseWarmEnable;
            this.WarmingTemperature = 35;
            this.WarmingPulseLength = 750; 
            this.VTrimOffset = 0;
            this.PagePrintThreshold = 0;
            this.PenIdleTimeout = 0;
            this.HighSpeedMode = null;
            this.SingleColumnMode = null;

        }

        //----------------------------------------------------
        // Save
        //----------------------------------------------------
        public void Save(Serializer serializer)
        {
            // The X format writes uppercase hex without a prefix; for example, 1024 becomes 400.
            serializer.Write("id", this.Id.ToString("X"));
            serializer.Write("description", this.Description);
            serializer.Write("driveVoltage", this.DriveVoltage);
            serializer.Write("firePulseLength", this.FirePulseLength);
            serializer.Write("enablePulseWarming", this.EnablePulseWarming.ToString());
            serializer.Write("warmingTemperature", (double)WarmingTemperature);
            serializer.Write("warmingPulseLength", (double)this.WarmingPulseLength);
            serializer.Write("vTrimOffset", this.VTrimOffset);
            serializer.Write("pagePrintThreshold", (double)this.PagePrintThreshold);
            serializer.Write("penIdleTimeout", (double)this.PenIdleTimeout);
            if (HighSpeedMode != null)
                serializer.Write("highSpeedMode", this.HighSpeedMode.Value);
            if (SingleColumnMode != null)
                serializer.Write("singleColumnMode", this.SingleColumnMode.Value);
            
               
        }
        //----------------------------------------------------
        // Load
        //----------------------------------------------------
        public void Load(Serializer serializer)
        {
            // Convert.ToInt32 with base 16 throws FormatException for text that is not
            // hexadecimal, which stops Load before any later field is read.
            string id = serializer.Read("id", "0");
            // The id is parsed as hexadecimal: "400" reads as 1024. Save and SaveAsUserDefined
            // write it in the same form.
            this.Id = Convert.ToInt32(id, 16);
            this.Description = serializer.Read("description", this.Description);
            this.DriveVoltage = serializer.Read("driveVoltage", this.DriveVoltage);
            this.FirePulseLength = serializer.Read("firePulseLength", this.FirePulseLength);
            // Enum.Parse ignores case here but throws ArgumentException for a name that
            // PulseWarmEnum does not define.
            this.EnablePulseWarming = (PulseWarmEnum)Enum.Parse(typeof(PulseWarmEnum), serializer.Read("enablePulseWarming", PulseWarmEnum.pulseWarmEnable.ToString()), true);
            this.WarmingTemperature = serializer.Read("warmingTemperature", this.WarmingTemperature);
            this.WarmingPulseLength = serializer.Read("warmingPulseLength", this.WarmingPulseLength);
            this.VTrimOffset = serializer.Read("vTrimOffset", this.VTrimOffset);
            this.PagePrintThreshold = serializer.Read("pagePrintThreshold", this.PagePrintThreshold);
            this.PenIdleTimeout = serializer.Read("penIdleTimeout", this.PenIdleTimeout);
            // These are reset first so that a section without the keys leaves them null instead of
            // keeping earlier values. Only the text 1 reads as true; any other present value reads
            // as false.
            this.HighSpeedMode = null;
            this.SingleColumnMode = null;
            id = serializer.GetValue("highSpeedMode");
            if (id != null)
                this.HighSpeedMode = (id == "1");
            id = serializer.GetValue("singleColumnMode");
            if (id != null)
                this.SingleColumnMode = (id == "1");
            // Clamping runs after every load; for example, a stored 50 becomes 35 and -40 becomes
            // -35.
            Validate();
        }

        private void Validate()
        {
            // clip this to range -35 to +35
            this.VTrimOffset = ((this.VTrimOffset < -35) ? -35 : this.VTrimOffset);
            this.VTrimOffset = ((this.VTrimOffset > 35) ? 35 : this.VTrimOffset);
        }

        internal void SaveAsUserDefined(Serializer serializer)
        {
            serializer.Write("id", this.Id.ToString("X"));
            serializer.Write("description", this.Description);
            // Only the id, description and pulse warming keep real values. The four keys written
            // with userDefined carry that text, and vTrimOffset, the threshold, the timeout and
            // the optional modes are left out.
            serializer.Write("driveVoltage", "userDefined");
            serializer.Write("firePulseLength", "userDefined");
            serializer.Write("enablePulseWarming", this.EnablePulseWarming.ToString());
            serializer.Write("warmingTemperature", "userDefined");
            serializer.Write("warmingPulseLength", "userDefined");
        }
    }
}
