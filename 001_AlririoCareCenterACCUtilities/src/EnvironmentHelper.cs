/*
 * Works out, once per process, the application's brand name and install folder. The constructor
 * asks CheckEnvironment for the brand and the model type, matches the lowercased brand against
 * four known names, and picks a folder under Program Files (x86): a ControlCenter folder for
 * commercial models and a Care Center folder otherwise. The getters only return what the
 * constructor stored.
 */
using System.IO;
using System.Management;
using System;
using Alririo.CareCenter.Plugin.ACCPlugin;


namespace Alririo.CareCenter.ACCUtilities
{
    public class EnvironmentHelper
    {
        private static EnvironmentHelper _instance;
        private string _installPath;
        private string _currentBrandName;
        public static EnvironmentHelper _Instance
        {
            get
            {
                // The instance is created on first access, so CheckEnvironment is queried only at
                // that point.
                if(_instance == null)
                {
                    _instance = new EnvironmentHelper();
                }
                 return _instance;
            }      
        }

        private enum TextColorType
        {
            MouseEventNorm = 0, MouseEventHover = 1, MouseEventPressed = 2, Normal = 3, Disable = 4
        }

        public EnvironmentHelper()
        {
            string brandName = CheckEnvironment.Instance.CheckBrand();
            // Lowercasing makes the match case-insensitive. A brand that matches none of the four
            // names leaves both _currentBrandName and _installPath null, and both getters then
            // return null.
            brandName = brandName.ToLower();

            
            // Example: a commercial model with a recognized brand gets ProgramFilesX86 combined
            // with that brand's folder and "ControlCenter\", while any other model type gets the
            // same brand folder with "Care Center\" instead.
            if(CheckEnvironment.Instance.CheckModelType()== ModelType.ModelTypeCommercial)// OwnerCare
            {
                if (brandName == "alririo")
                {
                    _currentBrandName = "Alririo";
                    // The relative part ends in a backslash, so the stored path ends with a
                    // separator.
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
               @"Alririo\ControlCenter\");
                }
                else if (brandName == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
               @"Gateway\ControlCenter\");
                }
                else if (brandName == "packard bell")
                {
                    _currentBrandName = "Packard Bell";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Packard Bell\ControlCenter\");
                }
                else if (brandName == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Founder\ControlCenter\");
                }
            }else// HPA
            {
                if(brandName == "alririo")
                {
                    _currentBrandName = "Alririo";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
               @"Alririo\Care Center\");
                }
                else if(brandName == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
               @"Gateway\Care Center\");
                }
                else if(brandName == "packard bell")
                {
                    _currentBrandName = "Packard Bell";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Packard Bell\Care Center\");
                }
                else if(brandName == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Founder\Care Center\");
                }                
            }
        }

        /// <summary>
        /// Returns the folder chosen in the constructor; Config combines it with the config file
        /// name.
        /// </summary>
        public string GetInstallPath()
        {
            return _installPath;
        }

        public string GetCurrentBrandName()
        {
            return _currentBrandName;
        }
    }

}
