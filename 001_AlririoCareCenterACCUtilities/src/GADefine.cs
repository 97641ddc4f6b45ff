using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Threading;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Names used for usage-tracking events. The comments say the enum member names are parsed as
    /// strings, so renaming a member changes the value that is sent.
    /// </summary>
    public class GADefine
    {
        public GADefine() 
        {
        }
        //NEW Action Mapping
        public static Dictionary<string, string> KeyIndex_mapping = new Dictionary<string, string>(){
            { "NULL",                   "0"},
            { "UnSet",                  "0"},
            
            //UI No Mapping
            { "MainUI",                 "1"},
            { "Tab",                    "2"},
            
            //Catlog Tab Mapping
            { "My_System",              "1"},            
            { "Health_Monitor",         "2"},
            { "Tune_up",                "1"},
            { "Recovery_Management",    "2"},
            { "Software_Assembler",     "2"},
            { "AOM_Agent",              "1"},            
            { "Update",                 "2"},
            { "Control_Panel",          "3"},
            { "Support",                "1"},
            { "Checkup",                "2"},
            { "Notification",           "1"},
            { "Setting",                "3"},
            { "Information",            "3"},
            { "Monitor",                "4"},
        };
        //ENUM String is defined for string parser use
        public enum ActionName 
        {
            NULL, //No Catlog name for Action parameter
            /// <summary>
            /// Per the comment, UnSet marks a value the engine should not send, which differs from
            /// NULL (no value).
            /// </summary>
            UnSet, //For GAGEngine check it should not be sent.
            FirstClicked_Plugin, //Reserved for CC or CSM
            MainUIClicked_Plugin, //Reserved for CSM
            My_System ,//current Device firmware/ driver version
            Health_Monitor ,    //Check current device components health battery HDD and status
            Tune_up ,   //Boost performance and saving storage and cleanning to improve system performance

            Recovery_Management ,   //Backup/Restore
            Software_Assembler,     //Software Assembler

            AOM_Agent ,     //Cloud agent for remote control
            Update ,        //Update for Critical / General update

            Control_Panel,  //Service center not avaliable service/ plugin will not be executed
            Support ,       //Support Page from Official Portal
            Checkup ,       //Checkup current device problem list by ALRIRIO Service Center expertise

            Notification ,          //Inner Notification/Warning Notification
            Setting ,               //Setting for ACC
            Information ,            //Single Device Information (User Manuel /Web URL/etc)

            /// <summary>
            /// The members below Information have no entry in KeyIndex_mapping, so looking them up
            /// there would fail.
            /// </summary>
            Summary, //Label only / The item displayed on left menu
            Hardware_configuration, //Old , No use in H2S
            Software_Inventory, //Old, No use in H2S
            Device_Driver , // Lable only / The item displayed on left menu
            FootBar , //Go Control Center/Go Cloud Pages
            
            Startup_Application , //Start up application for Tune up plugin
            Delete_junk_files , //Delete junk files for Tune up plugin
            Disk_Cleaner , //Disk Cleaner for Tune up plugin
            Disk_Defragment, //Disk Defragment for Tune up plugin

            Restore , //Boost performance for Recovery management plugin
            Back_Up , //Saving storage for Recovery management plugin

            Application , //Lable only / The item displayed on left menu
            History , //Lable only / The item displayed on left menu
            
            Overview , //Lable only / The item displayed on left menu
            Policies ,//Lable only / The item displayed on left menu

            Software_Deployment , //Alririo clould management
            Critical_Update, //Alririo clould management
            General_Update, //Alririo clould management
            Update_history, //Alririo clould management

            Remote_Management, //Alririo clould management
            Wake_On_LAN, //Alririo clould management

            Product_Registration , //Lable only / The item displayed on left menu
            Find_an_Answer, //Support Portal
            Service_center, //Only show halp us 2 if health monitor not works
            Warranty, //Only show halp us 2 if health monitor not works           
            
            Smart_Tuning , //Smart Tuning all picture
            Notification_Settings, //Notification all Setting picture
            Monitor , //monitor all Tab click

        };

        //ENUM String is defined for string parser use
        public enum ActionValue 
        {
            NULL,//No Value for Action parameter
            UnSet,//For GAGEngine check it should not be sent.

            My_System ,//current Device firmware/ driver version
            Tune_up ,   //Boost performance and saving storage and cleanning to improve system performance


            Recovery_Management ,   //Backup/Restore
            Software_Assembler,     //Software Assembler

            AOM_Agent ,     //Cloud agent for remote control
            Update ,        //Update for Critical / General update

            Control_Panel,  //Service center not avaliable service/ plugin will not be executed
            Support ,       //Support Page from Official Portal
            Checkup ,       //Checkup current device problem list by ALRIRIO Service Center expertise

            Notification ,          //Inner Notification/Warning Notification
            Settings ,               //Setting for ACC
            Information ,            //Single Device Information (User Manuel /Web URL/etc)
            Monitor,                //monitor Tab click

            Summary, //Label only / The item displayed on left menu
            Hardware_configuration, //Old , No use in H2S
            Software_Inventory, //Old, No use in H2S
            Device_Driver , // Lable only / The item displayed on left menu
            Health_Monitor ,    //Check current device components health battery HDD and status
            
            Startup_Application , //Start up application for Tune up plugin
            Delete_junk_files , //Delete junk files for Tune up plugin
            Disk_Cleaner , //Disk Cleaner for Tune up plugin
            Disk_Defragment, //Disk Defragment for Tune up plugin

            Restore , //Boost performance for Recovery management plugin
            Back_Up , //Saving storage for Recovery management plugin

            Application , //Lable only / The item displayed on left menu
            History , //Lable only / The item displayed on left menu
            
            Overview , //Lable only / The item displayed on left menu
            Policies ,//Lable only / The item displayed on left menu

            Software_Deployment , //Alririo clould management
            Critical_Update, //Alririo clould management
            General_Update, //Alririo clould management
            Update_history, //Alririo clould management

            Remote_Management, //Alririo clould management
            Wake_On_LAN, //Alririo clould management
            Product_Registration , //Lable only / The item displayed on left menu
            Find_an_Answer, //Support Portal
            Service_center, //Only show halp us 2 if health monitor not works
            Warranty, //Only show halp us 2 if health monitor not works
            
            /// <summary>
            /// Both Setting and Settings exist, and they produce different strings when parsed or
            /// sent.
            /// </summary>
            Setting ,               //Setting for ACC

            NoAction, //No action when button clicked
            More,   // => Apps page
            Install,// => Install app
            Uninstall, //uninstall app
            How_does_it_work , //Go more detail information
            View_Support_site_for_driver, // GO support ALRIRIO web site to download driver
            Download_User_Manual, //Go support ALRIRIO web site and download user Manual
            Export, //export Health report
            View_Suggestion, //view health suggestion
            /// <summary>
            /// Both restore and Restore exist. Enum.Parse is case-sensitive by default, so they are
            /// different members. Parsing with ignoreCase set to true resolves to just one of them.
            /// </summary>
            restore,  //restore 
            Set,  //set Warranty reminder
            Clean, // Clean junk file
            Search,// Go to search
            Delete,// Delete item
            Analyze,// Diskcleaner analyze 
            Optimize,// Startup optominze and diskdefragment optimize
            Refresh,//Refresh for My system
            Restore_System_to_Factory_Default,//Factory reset
            Restore_System_and_Retain_User_Data ,
            Restore_from_Restore_Point,
            Create_Factory_Default_Back_up,
            Create_Wifi_LAN_Drivers_Back_up,
            Create_System_Image_Back_up,//Restore end

            Enable_Service, // Remote mgmt
            Clear,          // Remote mgmt
            Import_certification, // Remote mgmt
            Diagnosis,      // Remote mgmt
            Change_Notification, //remote assist
            Change_Remote_Assistant, //remote assist
            Change_Remote_Desktop, //remote desktop
            Allow_Connections, //remote desktop
            Advanced_settings,
            Change,
            Open_Windows_Control_Panel,
            Register_product, //product registration from PR tool
            Create_an_Alririo_ID, //Registration portal
            Submit_create_Alririo_ID_form, //Registration portal
            Forgot_Password, //Registration portal
            Usage, //Registration portal
            View_Benefits_of_register_Alririo_ID, //Registration portal
            View_Privacy_Policy, //Registration portal
            Alririo_Community_link, //Support portal
            FAQ_link, //Support portal
            Support_link, //Support portal
            Copy_SN, //Service center
            Copy_SNID, //Service center
            Click_find_Service_Center_Information_link, //Service center
            Change_Country, //Warranty
            Check_hard_disk, //battery and hd
            Check_battery, //battery and hd
            Delete_single_history, //Tune up history hover
            Clear_all_history, //Tune up history hover
            Click_history, //Tune up history hover
            Auto_remove_junk_files, //Tune up auto
            Auto_disk_defragment, //Tune up auto
            AOM_Agent_Overview, //AOM
            AOM_Agent_History, //AOM
            AOM_Agent_Policies, //AOM
            AOM_Agent_Software_Deployment, //AOM
            Check_for_updates, // update latest
            Auto_update, // update Auto

            Startup_Toast, //Toast
            Startup_Click, //Toast
            Delete_junk_files_Toast, //Toast
            Delete_junk_files_Click, //Toast
            Disk_Cleaner_Toast, //Toast
            Disk_Cleaner_Click, //Toast
            Disk_Defragment_Toast, //Toast
            Disk_Defragment_Click, //Toast
            Smart_Delete_junk_files_Toast, //Toast
            Smart_Delete_junk_files_Click, //Toast
            Smart_Disk_Defragment_Toast, //Toast
            Smart_Disk_Defragment_Click, //Toast
            Registration_Toast, //Toast
            Registration_Click, //Toast
            Critical_update_Toast, //Toast
            Critical_update_Click, //Toast
            Storage_space_detection_Toast, //Toast
            Storage_space_detection_Click, //Toast
            Manage_policy_SW_distribution_Toast, //Toast
            Manage_policy_SW_distribution_Click, //Toast

            Scan,              //for Recovery management->Support->scan browser->Active apps file
            Open_File,         //for Recovery management->Support->Select file browser->open file
            Cancel,            //for Recovery management->Support->Select file browser->Cancel
            Redo,              //for Recovery management->Support->Active apps->hover app->Redo
            Auto_check,        //for Recovery management->Support->Active apps->hover app->Auto check
            Click_Warranty_extension_link , //for Warranty extension
        };

        //ENUM String is defined for string parser use
        public enum AppName
        {
            NULL, //No Catlog name for Action parameter
            UnSet, //For GAGEngine check it should not be sent.
            ControlCenter,
            CareCenter
        };

        //ENUM String is defined for string parser use
        public enum KeyName 
        {
            NULL, //No Catlog name for Action parameter
            UnSet, //For GAGEngine check it should not be sent.

            //UI No Mapping
            MainUI,
            Tab,

            //Catlog Tab Mapping
            My_System,            
            Health_Monitor,
            Tune_up,
            Recovery_Management,
            Software_Assembler,
            AOM_Agent,
            Update,
            Control_Panel,
            Support,
            Checkup,
            Notification,
            Setting,
            Information,
            Monitor,
        };
    }  
}
