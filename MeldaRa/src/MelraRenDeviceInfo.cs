namespace MeldaRa
{
    /// <summary>
    /// One device's saved configuration: its name, its type name (the key that matches it to a
    /// connected device), its overlay picture and its mapping and tuning data.
    /// </summary>
    public class MelraRenDeviceInfo
    {
        private readonly string m_name;
        private readonly string m_typeName;
        private string m_imageFile;

        public DeviceConfigData ConfigInfo;

        public MelraRenDeviceInfo(string name, string typeName, string imageFile, int index)
        {
            m_name = name;
            m_typeName = typeName;
            m_imageFile = imageFile;
            ConfigInfo = new DeviceConfigData();
        }

        /// <summary>
        /// Deep copy: the config data is copied too, so edits to the copy leave the source as it is.
        /// </summary>
        public MelraRenDeviceInfo(MelraRenDeviceInfo other)
        {
            m_name = other.m_name;
            m_typeName = other.m_typeName;
            m_imageFile = other.m_imageFile;
            ConfigInfo = new DeviceConfigData(other.ConfigInfo);
        }

        public string GetName()
        {
            return m_name;
        }

        public string GetTypeName()
        {
            return m_typeName;
        }

        /// <summary>
        /// The overlay picture's file, "" when none.
        /// </summary>
        public string GetImage()
        {
            return m_imageFile;
        }

        public void SetImage(string imageFile)
        {
            m_imageFile = imageFile;
        }
    }
}
