/*
 * Writes the support files that the client's pages load: an empty blank.htm and the
 * NodeletRefresher.js script in the cache directory, and chatterbox.htm and messageinbox.htm
 * placeholder pages in the working directory. Each creator builds a full path by appending a file
 * name to a client directory, then passes fixed text to CreateFile, which handles the writing, the
 * optional overwrite prompt and error logging. The placeholder pages link the stylesheet of the
 * current skin. The script fills page elements from .dat files named after those elements, so
 * whatever writes the .dat files must use the same names.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace E2Explorer
{
    /// <summary>
    /// Represents a static class that will create files taht the Explorer will use
    /// </summary>
    public static class FileCreator
    {
        /// <summary>
        /// Creates the files required for the client to successfully run.
        /// </summary>
        /// <param name="client"> The client </param>
        public static void CreateRequiredFiles(E2Client client)
        {
            // Every file is written with confirmOverwrite false, so each call replaces any earlier
            // copy without asking. A failure that CreateFile catches is only logged, so the
            // remaining writes still run.
            CreateBlankHtmlFile(client);
            CreateJavaScriptFile(client);
            CreateChatterboxHtmlFile(client);
            CreateMessageInboxHtmlFile(client);
        }

        #region Create Files
        

        /// <summary>
        /// Creates the chatterbox file
        /// </summary>
        /// <param name="client"> The client </param>
        public static void CreateChatterboxHtmlFile(E2Client client)
        {
            if (client == null)
                return;

            // The name is appended directly, so WorkingDirectory must end with a directory
            // separator; for a working directory of C:\E2\ this gives C:\E2\chatterbox.htm.
            string filename = client.WorkingDirectory + @"chatterbox.htm";
            // The skin name is used twice, as folder and as file name: with skin Blue the
            // stylesheet is SkinsDirectory + Blue\Blue.css, so SkinsDirectory also needs a
            // trailing separator.
            string content = "<html><head><link rel=\"stylesheet\" href=\"" + client.SkinsDirectory + client.Configurations.Skin + "\\" + client.Configurations.Skin + ".css\" type=\"text/css\" /></head><body><p>Please wait for the chatterbox, message inbox, other users, and rooms to load...</p></body></html>";
            CreateFile(client, filename, content, false);
        }

        /// <summary>
        /// Createst he messageinbox file
        /// </summary>
        /// <param name="client"> The client </param>
        public static void CreateMessageInboxHtmlFile(E2Client client)
        {
            if (client == null)
                return;

            // Same layout as the chatterbox page: the current skin's stylesheet and a fixed
            // notice, here for an inbox that is empty or has not loaded yet.
            string filename = client.WorkingDirectory + @"messageinbox.htm";
            string content = "<html><head><link rel=\"stylesheet\" href=\"" + client.SkinsDirectory + client.Configurations.Skin + "\\" + client.Configurations.Skin + ".css\" type=\"text/css\" /></head><body><p>Either your messages have not loaded yet, or you do not have any private messages.</p></body></html>";
            CreateFile(client, filename, content, false);
        }

        /// <summary>
        /// Creates the file specified with the specified content
        /// </summary>
        /// <param name="client"> The client </param>
        /// <param name="path"> The path of the file to create </param>
        /// <param name="content"> The content to put into the file </param>
        /// <param name="confirmOverwrite"> True to confirm overwriting the file </param>
        /// <returns> TRUE if and only if the specifed file was created successfully </returns>
        public static bool CreateFile(E2Client client, string path, string content, bool confirmOverwrite)
        {
            // A null client or path returns false with nothing logged, because logging goes
            // through the client. Null content is treated as empty and produces a zero-byte file.
            if (client == null)
                return false;
            if (path == null)
                return false;
            if (content == null)
                content = String.Empty;

            bool result = false;
            StreamWriter sw = null;

            // The prompt appears only when the caller asks for it and the file already exists. Any
            // answer other than No goes on to overwrite.
            if (File.Exists(path) && confirmOverwrite)
            {
                if (client.UserInterface.DisplayYesNoDialog("The file\n" + path + "\nalready exists.\n\nDo you want to overwrite this file?", "Overwrite File?") == DialogResult.No)
                    return false;
            }

            // Result becomes true only after the write, flush and close all succeed. Setting sw to
            // null after the close keeps the finally block from closing it a second time.
            try
            {
                // CreateText truncates an existing file. If Write or Flush throws, the writer is
                // closed in finally.
                sw = File.CreateText(path);
                sw.Write(content);
                sw.Flush();
                sw.Close();
                sw = null;
                result = true;
            }
            catch (UnauthorizedAccessException uex)
            {
                // Node id 0 and an empty title are passed because this error belongs to no node.
                client.LogError("Not authorized to create file (" + path + ")", 0, "", uex);
            }
            catch (ArgumentNullException anex)
            {
                client.LogError("Path cannot be null", 0, "", anex);
            }
            catch (ArgumentException aex)
            {
                // ArgumentNullException derives from ArgumentException and so must be caught
                // first. An empty path, or one with invalid characters, lands here.
                client.LogError("Problem with file name (" + path + ")", 0, "", aex);
            }
            catch (PathTooLongException ptlex)
            {
                client.LogError("Path too long (" + path + ")", 0, "", ptlex);
            }
            catch (DirectoryNotFoundException dnfex)
            {
                // PathTooLongException and DirectoryNotFoundException derive from IOException and
                // must come before its catch. A missing folder is not created here, so the write
                // fails and is logged.
                client.LogError("Directory not found (" + path + ")", 0, "", dnfex);
            }
            catch (NotSupportedException nsex)
            {
                client.LogError("Operation not supported", 0, "", nsex);
            }
            catch (ObjectDisposedException odex)
            {
                client.LogError("StreamWriter disposed", 0, "", odex);
            }
            catch (IOException ioex)
            {
                // Any other I/O failure ends here, such as the file being held open by another
                // process. Exceptions of types not listed above are not caught and reach the
                // caller.
                client.LogError("I/O error", 0, "", ioex);
            }
            finally
            {
                // Closing flushes again, which fails the same way; that failure is already logged.
                if (sw != null)
                    try { sw.Close(); } catch (IOException) { }
            }
            // False here means a caught exception. Null arguments and a declined overwrite have
            // already returned false earlier.
            return result;
        }

        /// <summary>
        /// Creates a blank html file in the client's cache directory
        /// </summary>
        /// <param name="client"> The client </param>
        public static void CreateBlankHtmlFile(E2Client client)
        {
            if (client == null)
                return;

            // Empty content gives a zero-byte file. Unlike the placeholder pages, it goes to
            // CacheDirectory rather than WorkingDirectory.
            CreateFile(client, client.CacheDirectory + @"blank.htm", "", false);
        }

        /// <summary>
        /// Besides the nodelet refreshers, the script draws a month calendar. Calendar uses the
        /// given date, or today when none is given. It emits one empty cell per weekday before the
        /// first of the month, takes the last day as the day before the first of the next month,
        /// starts a new row at each Sunday, and pads the final row to seven cells. For a month
        /// whose first falls on a Wednesday (getDay 3), three empty cells lead; for a 30-day month
        /// ending on a Friday, one trailing cell follows. SetCalendar wraps month 12 to 0 of the
        /// next year, and -1 to 11 of the previous year.
        /// </summary>
        private static void CreateJavaScriptFile(E2Client client)
        {
            // The fetches in the script use relative names, so each .dat file is looked up
            // relative to the page that includes the script.
            string filename = client.CacheDirectory + @"NodeletRefresher.js";
            // Initialize starts the refreshers and then draws the calendar into the LogCalendar
            // element. RefreshNodelet requests nodelet + '.dat' asynchronously, using the ActiveX
            // XMLHTTP object when it exists and XMLHttpRequest otherwise. It puts the response
            // text into the element whose id is the nodelet name, and swallows request and update
            // errors. Each refresher started by RefreshNodelets reschedules itself with
            // setTimeout: chatterbox every 5 s, session every 15 s, rooms every 150 s, and new
            // writeups, other users, inbox, cool nodes and ed cools every 30 s. Each day cell
            // links to a title made of the month name, day and year joined by '+'.
            string content = 
            "\r\n" +
            "function Initialize(){\r\n" +
            "\tRefreshNodelets();\r\n" +
            "\tdocument.getElementById('LogCalendar').innerHTML=Calendar();\r\n" +
            "}\r\n" +
            "function RefreshNodelets(){\r\n" +
            "\tRefreshSessionNodelet();\r\n" +
            "\tRefreshNewWriteupsNodelet();\r\n" +
            "\tRefreshOtherUsersNodelet();\r\n" +
            "\tRefreshRoomsNodelet();\r\n" +
            "\tRefreshChatterboxNodelet();\r\n" +
            "\tRefreshMessageInboxNodelet();\r\n" +
            "\tRefreshCoolNodesNodelet();\r\n" +
            "\tRefreshEdCoolsNodelet();\r\n" +
            "}\r\n" +
            "function RefreshNodelet(nodelet) {\r\n" +
            "\tvar objXml = null;\r\n" +
            "\tif (window.ActiveXObject) {\r\n" +
            "\t\tobjXml = new ActiveXObject('Microsoft.XMLHTTP');\r\n" +
            "\t}\r\n" +
            "\telse if (window.XMLHttpRequest) {\r\n" +
            "\t\tobjXml = new XMLHttpRequest();\r\n" +
            "\t}\r\n" +
            "\tif (objXml != null)\r\n" +
            "\t{\r\n" +
            "\t\tvar datafile = nodelet + '.dat';\r\n" +
            "\t\tobjXml.open('GET', datafile, true);\r\n" +
            "\t\tobjXml.onreadystatechange=function() {\r\n" +
            "\t\t\tif (objXml.readyState==4) {\r\n" +
            "\t\t\t\ttry {\r\n" +
            "\t\t\t\t\tdocument.getElementById(nodelet).innerHTML = objXml.responseText;\r\n" +
            "\t\t\t\t}\r\n" +
            "\t\t\t\tcatch(exception) {\r\n" +
            "\t\t\t\t\t// do nothing\r\n" +
            "\t\t\t\t}\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}\r\n" +
            "\t\ttry{\r\n" +
            "\t\t\tobjXml.send(null);\r\n" +
            "\t\t}catch(e){}\r\n" +
            "\t}\r\n" +
            "\telse\r\n" +
            "\t{\r\n" +
            "\t\t// XMLHTTP not supported\r\n" +
            "\t}\r\n" +
            "}\r\n" +
            "function RefreshSessionNodelet() {\r\n" +
            "\tRefreshNodelet('SessionNodelet');\r\n" +
            "\tsetTimeout('RefreshSessionNodelet()', 15000);\r\n" +
            "}\r\n" +
            "function RefreshNewWriteupsNodelet() {\r\n" +
            "\tRefreshNodelet('NewWriteupsNodelet');\r\n" +
            "\tsetTimeout('RefreshNewWriteupsNodelet()', 30000);\r\n" +
            "}\r\n" +
            "function RefreshOtherUsersNodelet() {\r\n" +
            "\tRefreshNodelet('OtherUsersNodelet');\r\n" +
            "\tsetTimeout('RefreshOtherUsersNodelet()', 30000);\r\n" +
            "}\r\n" +
            "function RefreshRoomsNodelet() {\r\n" +
            "\tRefreshNodelet('RoomsNodelet');\r\n" +
            "\tsetTimeout('RefreshRoomsNodelet()', 150000);\r\n" +
            "}\r\n" +
            "function RefreshChatterboxNodelet() {\r\n" +
            "\tRefreshNodelet('ChatterboxNodelet');\r\n" +
            "\tsetTimeout('RefreshChatterboxNodelet()', 5000);\r\n" +
            "}\r\n" +
            "function RefreshMessageInboxNodelet() {\r\n" +
            "\tRefreshNodelet('MessageInboxNodelet');\r\n" +
            "\tsetTimeout('RefreshMessageInboxNodelet()', 30000);\r\n" +
            "}\r\n" +
            "function RefreshRandomNodelet() {\r\n" +
            "\tRefreshNodelet('RandomNodelet');\r\n" +
            "\tsetTimeout('RefreshRandomNodelet()', 145000);\r\n" +
            "}\r\n" +
            "function RefreshCoolNodesNodelet() {\r\n" +
            "\tRefreshNodelet('CoolNodesNodelet');\r\n" +
            "\tsetTimeout('RefreshCoolNodesNodelet()', 30000);\r\n" +
            "}\r\n" +
            "function RefreshEdCoolsNodelet() {\r\n" +
            "\tRefreshNodelet('EdCoolsNodelet');\r\n" +
            "\tsetTimeout('RefreshEdCoolsNodelet()', 30000);\r\n" +
            "}\r\n" +
            "function ClearNotification(id){\r\n" +
            "\tdocument.getElementById('id_'+id).innerHTML='Cleared';\r\n" +
            "}\r\n" +
            "function DateAdd(interval,number,date){\r\n" +
            "\tif(!interval||number==0)\r\n" +
            "\t\treturn date;\r\n" +
            "\tswitch(interval.toLowerCase()){\r\n" +
            "\t\tcase \"ms\":date.setMilliseconds(date.getMilliseconds()+number);break;\r\n" +
            "\t\tcase \"s\":date.setSeconds(date.getSeconds()+number);break;\r\n" +
            "\t\tcase \"n\":date.setMinutes(date.getMinutes()+number); break;\r\n" +
            "\t\tcase \"h\":date.setHours(date.getHours()+number);break;\r\n" +
            "\t\tcase \"d\":date.setDate(date.getDate()+number);break;\r\n" +
            "\t\tcase \"m\":date.setMonth(date.getMonth()+number);break;\r\n" +
            "\t\tcase \"y\":date.setFullYear(date.getFullYear()+number);break;\r\n" +
            "\t}\r\n" +
            "\treturn date;\r\n" +
            "}\r\n" +
            "function SetCalendar(y,m){\r\n" +
            "\tif(m>=12){\r\n" +
            "\t\tm=0;\r\n" +
            "\t\ty+=1;\r\n" +
            "\t}else if(m<0){\r\n" +
            "\t\tm=11;\r\n" +
            "\t\ty-=1;\r\n" +
            "\t}\r\n" +
            "\tvar date=new Date();\r\n" +
            "\tdate.setFullYear(y,m,1);\r\n" +
            "\tdocument.getElementById('LogCalendar').innerHTML=Calendar(date);\r\n" +
            "}\r\n" +
            "function Calendar(date){\r\n" +
            "\tif(date==null)date=new Date();\r\n" +
            "\tvar now=new Date();\r\n" +
            "\tvar todayD=now.getDate();\r\n" +
            "\tvar d=date.getDate();\r\n" +
            "\tvar m=date.getMonth();\r\n" +
            "\tvar y=date.getFullYear();\r\n" +
            "\tmonths=new Array('January','February','March','April','May','June','July','August','September','October','November','December');\r\n" +
            "\tvar firstOfThisMonth=new Date(y,m,1);\r\n" +
            "\tvar lastOfThisMonth=DateAdd('d',-1,new Date(y,m+1,1));\r\n" +
            "\tvar html='<div class=\"Calendar\"><table border=\"1\"><tr class=\"CalendarHeader\"><th colspan=\"7\"><a href=\"JavaScript:void(0);\" onclick=\"SetCalendar('+y+','+(m-1)+');\">&lt;&lt;</a> '+months[m]+' '+y+' <a href=\"JavaScript:void(0);\" onclick=\"SetCalendar('+y+','+(m+1)+');\">&gt;&gt;</a></th></tr><tr><th>S</th><th>M</th><th>T</th><th>W</th><th>T</th><th>F</th><th>S</th></tr>';\r\n" +
            "\tfor(i=0;i<firstOfThisMonth.getDay();i++){\r\n" +
            "\t\thtml+='<td class=\"Empty\">&nbsp;</td>';\r\n" +
            "\t}\r\n" +
            "\tvar curDate=1;\r\n" +
            "\tvar dow=firstOfThisMonth.getDay();\r\n" +
            "\twhile(curDate<=lastOfThisMonth.getDate()){\r\n" +
            "\t\tif(dow==0&&curDate>1){\r\n" +
            "\t\t\thtml+='</tr><tr>';\r\n" +
            "\t\t}\r\n" +
            "\t\tif(todayD==curDate&&m==now.getMonth()&&y==now.getFullYear()){\r\n" +
            "\t\t\thtml+='<td class=\"Today\">';\r\n" +
            "\t\t}else{\r\n" +
            "\t\t\thtml+='<td>';\r\n" +
            "\t\t}\r\n" +
            "\t\thtml+='<a href=\"myapp://blank.htm?op=load&title='+months[m]+'+'+curDate+',+'+y+'\">'+curDate+'</a></td>';\r\n" +
            "\t\tcurDate+=1;\r\n" +
            "\t\tdow=(dow+1)%7;\r\n" +
            "\t}\r\n" +
            "\tif(dow>0){\r\n" +
            "\t\tfor(i=dow;i<7;i++){\r\n" +
            "\t\t\thtml+='<td class=\"Empty\">&nbsp;</td>';\r\n" +
            "\t\t}\r\n" +
            "\t}\r\n" +
            "\thtml+='</tr></table><div class=\"OtherLogs\"><a href=\"myapp://blank.htm?op=load&title=editor log:+'+months[m]+'+'+y+'\">Editor Logs</a><br /><a href=\"myapp://blank.htm?op=load&title=root log:+'+months[m]+'+'+y+'\">Root Logs</a></div>';\r\n" +
            "\treturn html;\r\n" +
            "}\r\n" +
            "function FadeOut(val,speed) {\r\n" +
            "\tdocument.getElementById('PopupMessage').style.display='block';\r\n" +
            "\tdocument.getElementById('PopupMessage').style.filter='alpha(opacity='+val+')';\r\n" +
            "\tif (val > 0) {\r\n" +
            "\t\tsetTimeout('FadeOut('+(val-.1)+')', val/4);\r\n" +
            "\t}\r\n" +
            "\telse {\r\n" +
            "\t\tdocument.getElementById('PopupMessage').style.display='none';\r\n" +
            "\t}\r\n" +
            "};\r\n";
            // No overwrite prompt is requested, so each call replaces the script with the text
            // above.
            CreateFile(client, filename, content, false);
        }
        #endregion
    }
}
