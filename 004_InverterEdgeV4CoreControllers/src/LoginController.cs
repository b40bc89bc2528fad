/*
 * Serves the login endpoints. Each successful login writes the same session keys: username,
 * password, userrights, realname, phone, sc and lk. LoginValidation reads these keys back and
 * UserLogout clears them. A login can pass in three ways: a posted username and password matched
 * against usermanagement, an SSO token checked against systemconfig rows and a remote verify URL,
 * or a loginfree flag in systemconfig. Once the credentials pass, loadSystemStatus summarises
 * licensekey and inverterconfig as JSON, and the caller returns "2" or a message instead of "1"
 * when that state is not ready. Every endpoint returns a plain string, and most errors caught
 * inside a try block come back as the exception message.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using MySqlConnector;
using System.Data;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// The route template maps each public method to its own path, Login/&lt;MethodName&gt;, so
    /// renaming a method changes its URL.
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class LoginController : Controller
    {
        [HttpGet]
        public string LoginValidation()
        {
            string outstring = "0";
            if (!HttpContext.Session.IsAvailable)
            {
                outstring = "0"; 
            }
            else{
                string userName = HttpContext.Session.GetString("username");
                string password = HttpContext.Session.GetString("password");
                string userRights = HttpContext.Session.GetString("userrights");
                string realName = HttpContext.Session.GetString("realname");
                string phone = HttpContext.Session.GetString("phone");
                string sc = HttpContext.Session.GetString("sc");
                string lk = HttpContext.Session.GetString("lk");
                if (userName != null && password != null && userRights != null && realName != null && phone != null)               
                {
                    outstring = userName + ";" + userRights + ";" + realName + ";" + phone + ";" +sc +";" + lk;
                }
                else
                {
                    outstring = "0";               
                }
            }

            return outstring;
        }


        [HttpPost]
        public string CheckLoginLevel()
        {
            string outstring = "0";

            // Form values come through StringValues.ToString(), which gives an empty string for an
            // absent field, so a missing field reaches the lookup as an empty string rather than
            // null.
            string userName    = HttpContext.Request.Form["username"].ToString();
            string password    = HttpContext.Request.Form["password"].ToString();  
            string userRights  = HttpContext.Request.Form["userrights"].ToString(); 
            string realName    = HttpContext.Request.Form["realname"].ToString(); 
            string phone       = HttpContext.Request.Form["phone"].ToString(); 
 
            string sc       = HttpContext.Request.Form["sc"].ToString(); 
            string lk       = HttpContext.Request.Form["lk"].ToString();
               
            if (userName != null && password != null && userRights != null && realName != null && phone != null)               
            {
                string connstr=WebConStr.GetConnStr();
                string sqlselect = "SELECT password,userrights,realname,phone FROM usermanagement WHERE username=@username";
                MySqlConnection sqlconn = new MySqlConnection(connstr);
                try
                {
                    sqlconn.Open();
                    MySqlCommand cmd = new MySqlCommand(sqlselect, sqlconn);
                    cmd.Parameters.AddWithValue("@username", userName);
                    MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                    DataSet dataset = new DataSet();
                    adapter.Fill(dataset);
                    sqlconn.Close();
                    // Column 0 is password because of the SELECT order above. The comparison is an
                    // exact, case-sensitive string match, and an empty result set is treated the
                    // same as a wrong password.
                    if (dataset.Tables[0].Rows.Count <= 0 || dataset.Tables[0].Rows[0][0].ToString() != password)
                    {
                        return outstring;
                    }
                    userRights = dataset.Tables[0].Rows[0][1].ToString();
                    realName = dataset.Tables[0].Rows[0][2].ToString();
                    phone = dataset.Tables[0].Rows[0][3].ToString();
                }
                catch (Exception msg)
                {
                    return msg.Message;
                }

                // The session is written before the licence check, so a "2" reply still leaves the
                // user logged in.
                HttpContext.Session.SetString("username",userName);
                HttpContext.Session.SetString("password",password);
                HttpContext.Session.SetString("userrights",userRights);   //set user grade
                HttpContext.Session.SetString("realname",realName);
                HttpContext.Session.SetString("phone",phone);

                HttpContext.Session.SetString("sc",sc);
                HttpContext.Session.SetString("lk",lk);

                string resStr = loadSystemStatus();

                // loadSystemStatus puts an exception message into licenseStatus or configStatus
                // when a query fails, so a database error there also ends in "2" here.
                systemStatus systemsta = JsonConvert.DeserializeObject<systemStatus>(resStr);
                if (systemsta.licenseDays=="0"||systemsta.licenseStatus!="1"||systemsta.configStatus!="1")
                {
                    outstring="2";
                }
                else
                {
                    outstring = "1";
                }
            }
            return outstring;
        }

		[HttpPost]
		public string checkSSOLogin()
		{
			string outstring = "0";            
			string sso_token = HttpContext.Request.Form["sso_token"].ToString();
            // Form values are never null here, so in practice only the empty-string test matters.
            if (sso_token==null||sso_token=="") return outstring;

            // Invalid base64 throws a FormatException outside any try block, so the request fails
            // with an exception rather than "0".
            string toDecodeStr = Base64Decode(sso_token);
            string[] token = toDecodeStr.Split("_");
            // The decoded text must split into exactly three parts, so a username or source that
            // contains "_" makes the token rejected with "0".
            if (token.Length !=3)
            {
                return outstring;
            }
            // The licence state is fixed before the token is checked. It only decides between "1"
            // and "2" once every check passes.
            bool bsoStatus ;
            string resStr = loadSystemStatus();
            systemStatus systemsta = JsonConvert.DeserializeObject<systemStatus>(resStr);
            if (systemsta.licenseDays=="0"||systemsta.licenseStatus!="1"||systemsta.configStatus!="1")
            {
                bsoStatus = false ;
            }
            else
            {
                bsoStatus = true ;
            }
            string userName = token[0];
            string rToken   = token[1];
            string tStamp  = token[2];
            // These stay empty unless the user row is found. They are copied into the session on
            // success.
            string password = "" ;
            string userRights = "" ;
            string realName = "" ;
            string phone = "" ;


            bool bUserExist ;
            string connstr=WebConStr.GetConnStr();
			string sqlselect = "SELECT password,userrights,realname,phone FROM usermanagement WHERE username=@username";
            MySqlConnection sqlconn = new MySqlConnection(connstr);
            
			try
			{
				sqlconn.Open();
				MySqlCommand cmd = new MySqlCommand(sqlselect, sqlconn);
				cmd.Parameters.AddWithValue("@username", userName);
				MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();
				int rowscount = dataset.Tables[0].Rows.Count;
				if (rowscount > 0)
                {
                    bUserExist = true ;
                    password = dataset.Tables[0].Rows[0][0].ToString();
                    userRights = dataset.Tables[0].Rows[0][1].ToString();
                    realName = dataset.Tables[0].Rows[0][2].ToString();
                    phone = dataset.Tables[0].Rows[0][3].ToString();
					
				}
				else
				{
					bUserExist = false;
				}
			}
			catch (Exception msg)
			{
				return msg.Message;
			}
            
            bool bInWhitelist = false ;
			// Up to 1000 systemconfig rows with the fixed config name supply configvalue entries.
			// The middle token part must equal one of them exactly, using case-sensitive string
			// equality.
			sqlselect = "SELECT configname,configvalue FROM systemconfig WHERE configname='" + "SSO白名单" + "'" + " ORDER BY id DESC LIMIT 1000";
			try
			{
				sqlconn.Open();
				MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();

				int rowscount = dataset.Tables[0].Rows.Count;
				// If no such rows exist, every token fails the list check and gets "4", provided
				// the user exists.
				if (rowscount <= 0)
				{
                    bInWhitelist = false ;
				}
				else
				{
                    String[] svWhiteList = new string[rowscount] ;
					for (int i = 0; i < rowscount; i++)
					{
						svWhiteList[i] = dataset.Tables[0].Rows[i][1].ToString();
					}
                    if (svWhiteList.Contains(rToken))
					{
						bInWhitelist = true ;
					}
					else
					{
						bInWhitelist = false ;
					}					
				}
			}
			catch (Exception msg)
			{
				return msg.Message;
			}


            
            // tStamp is read as milliseconds since 1970. A non-numeric value throws from
            // Convert.ToInt64 outside any try block.
            long timestamp = Convert.ToInt64(tStamp);
            DateTime dt = ConvertIntToDateTime(timestamp);
            TimeSpan ts = DateTime.Now - dt;
            double tsDoubleInSeconds = ts.TotalSeconds ;
            bool bInTime ;
            // The token is accepted only if it was stamped 0 to 300 seconds ago in local time. For
            // example, 120 seconds old passes, while 301 seconds old or any future stamp fails and
            // gives "5" if the earlier checks pass.
            if (tsDoubleInSeconds<=300 && tsDoubleInSeconds>=0)
            {
                bInTime = true ;
            }
            else
            {
                bInTime = false ;
            }
            //Load SSO token verification url
            bool bSVurlexist = false ;
            bool bSSOVerify = false ; 
            string jReceived ;
            string verifyMsg = "" ;



			//load data
			sqlselect = "SELECT configname,configvalue,configtext FROM systemconfig WHERE configname='" + "SSO验证URL" + "'" + " AND configtext=@configtext" + " ORDER BY id DESC LIMIT 1";
			// Picks the newest verify URL row whose configtext equals the middle token part. The
			// URL is taken from configvalue, and the original encoded token is appended as the
			// sso_token query parameter.
			try
			{
				sqlconn.Open();
				MySqlCommand cmd = new MySqlCommand(sqlselect, sqlconn);
				cmd.Parameters.AddWithValue("@configtext", rToken);
				MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();

				int rowscount = dataset.Tables[0].Rows.Count;
				if (rowscount <= 0)
				{
                    bSVurlexist = false ;
                    bSSOVerify = false ;
				}
				else
				{
                    bSVurlexist = true ;
                    string url = dataset.Tables[0].Rows[0][1].ToString();
                    string svUrlRq = url + "?sso_token="+ sso_token;
                    // A timeout or error status from the remote GET throws inside HttpGetInfo and
                    // is caught below, so the caller receives that exception message instead of a
                    // code.
                    jReceived = HttpGetInfo(svUrlRq);
                    sourceResp sResp = JsonConvert.DeserializeObject<sourceResp>(jReceived);
                    // The remote reply must be JSON whose code field is the string "200". Any
                    // other code counts as a failed verification.
                    if (sResp.code== "200" )
                    {
                        bSSOVerify = true ;
                    }
                    else
                    {
                        bSSOVerify = false ;
                        verifyMsg = sResp.msg ;
                    }
				}
			}
			catch (Exception msg)
			{
				return msg.Message;
			}           

            // All five checks must hold. Otherwise the first false one, in the order user, list,
            // time, URL, verify, picks "3" to "7". For example, a known and listed user with a
            // 400-second-old stamp gets "5".
            if (bInWhitelist&&bInTime&&bUserExist&&bSVurlexist&&bSSOVerify)
            {
				if (bsoStatus)
				{
					outstring = "1";  //normal skip
				}
				else
				{
					outstring = "2";  //limit skip
				}

				HttpContext.Session.SetString("username",userName);
                HttpContext.Session.SetString("password",password);
                HttpContext.Session.SetString("userrights",userRights);   //set user grade
                HttpContext.Session.SetString("realname",realName);
                HttpContext.Session.SetString("phone",phone);

				// SSO logins always get these fixed sc and lk values, whatever the token says.
				HttpContext.Session.SetString("sc","distributor");
				HttpContext.Session.SetString("lk","/Default.html");
            }
            else
            {
                if (!bUserExist)
                {
                    outstring = "3";
                }
                else if (!bInWhitelist)
                {
                    outstring = "4";
                }
                else if (!bInTime)
                {
                    outstring = "5";
                }
                else if (!bSVurlexist)
                {
                    outstring = "6";
                }
                else if (!bSSOVerify)
                {
                    outstring = "7";
                }                
            }
            return outstring;
		}

        [HttpPost]
        public string UserLogin()
        {
            string outstring;
            string userName = HttpContext.Request.Form["username"].ToString();
            string password = HttpContext.Request.Form["password"].ToString();
            // sysLan selects the nameArr column, 0 or 1. int.Parse runs outside the try block, so
            // a non-numeric value throws, while an out-of-range number fails later inside the try
            // block and comes back as an exception message.
            int language = int.Parse(HttpContext.Request.Form["sysLan"].ToString());

            outstring = "0";
            string connstr=WebConStr.GetConnStr();
            // SELECT * makes this code depend on column positions: 2 is password, 3 is userrights,
            // 4 is realname and 5 is phone.
            string sqlselect = "SELECT * FROM usermanagement WHERE username=@username" ;
            MySqlConnection sqlconn = new MySqlConnection(connstr);
            try
            {
                sqlconn.Open();
                MySqlCommand cmd = new MySqlCommand(sqlselect, sqlconn);
                cmd.Parameters.AddWithValue("@username", userName);
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                sqlconn.Close();
                int colscount = dataset.Tables[0].Columns.Count;
                int rowscount = dataset.Tables[0].Rows.Count;
                if (rowscount <= 0)
                {
                    outstring = nameArr.titles[0, language];
                }
                else
                {
                    if (dataset.Tables[0].Rows[0][2].ToString() == password)
                    {
                     
                        HttpContext.Session.SetString("username",userName);
                        HttpContext.Session.SetString("password",password);
                        HttpContext.Session.SetString("userrights",dataset.Tables[0].Rows[0][3].ToString());   //set user grade
                        HttpContext.Session.SetString("realname",dataset.Tables[0].Rows[0][4].ToString());
                        HttpContext.Session.SetString("phone",dataset.Tables[0].Rows[0][5].ToString());
                        
                        HttpContext.Session.SetString("sc","distributor");
                        HttpContext.Session.SetString("lk","/Default.html");
                        string resStr = loadSystemStatus();

                        systemStatus systemsta = JsonConvert.DeserializeObject<systemStatus>(resStr);
                        if (systemsta.licenseDays=="0"||systemsta.licenseStatus!="1"||systemsta.configStatus!="1")
                        {
                            // Only the rights value equal to this literal gets "2". Any other
                            // account gets the titles row 1 message, even though its session is
                            // already set.
                            if (dataset.Tables[0].Rows[0][3].ToString() == "管理员")    //"administrator"
                            {
                                outstring="2";
                            }
                            else
                            {
                                outstring = nameArr.titles[1, language];
                            }
                        }
                        else
                        {
                            outstring = "1";
                        }
                    }
                    else
                    {
                        outstring = nameArr.titles[2, language];
                    }
                }
            }
            catch (Exception msg)
            {
                return msg.Message;
            }

            return outstring;
        }



        [HttpGet]
        public string UserLogout()
        {
            string outstring="0";

            if (!HttpContext.Session.IsAvailable)
            {
                outstring = "0";         
            }
            else{
                outstring = HttpContext.Session.GetString("lk");
                HttpContext.Session.Clear();
            }

            return outstring;
        }

        [HttpGet]
        public string CheckAppRunning()
        {
            string outstring;
            string connstr=WebConStr.GetConnStr();
            MySqlConnection sqlconn = new MySqlConnection(connstr);

            string sqlselect = "";
		    string year_month=currentYearMonth();
            // Only the newest row by Id is read. Its date and time columns are combined into one
            // timestamp.
            sqlselect = "SELECT 日期, 时间 FROM realdata"+year_month+" ORDER BY Id DESC LIMIT 1" ;
            try
			{
				sqlconn.Open();
				MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();  //closure after this operation
				int rowscount = dataset.Tables[0].Rows.Count;

				if (rowscount <= 0)
				{
					outstring = "0";    // no data , false
				}
				else
				{
					string sDate = dataset.Tables[0].Rows[0][0].ToString();
					string sTime = dataset.Tables[0].Rows[0][1].ToString();
                    string strDate;
                    // The date has "/" replaced by "-" and the time is cut to its first 8
                    // characters, so "12:30:45.123" becomes "12:30:45", joined with "T" for
                    // DateTime.Parse. A time shorter than 8 characters throws and is returned as a
                    // message.
                    string tFirst = sDate.Replace('/','-');
                    string tSecond = sTime.Substring(0,8);
                    strDate = tFirst + "T" + tSecond;

					DateTime modifyTime = DateTime.Parse(strDate);
					// The newest row counts as fresh if its timestamp is no more than 20 seconds
					// older than the server's local clock.
					if (DateTime.Now.AddSeconds(-20)>modifyTime)
					{
						outstring = "0";   //no new data , false
					}
					else
					{
						outstring = "1";   // new comming data , true
					}

				}
			}
			catch (Exception msg)
			{
				string errMsg=msg.Message;
                outstring = errMsg;

			}
            // This second test runs only when the first step gave "0", not when it gave an error
            // message. It reads the newest Id three times, 500 ms apart, and reports "1" if any
            // two reads differ, so rows added in that second count even when their stored time is
            // stale.
            if (outstring == "0")
            {
                sqlselect = "SELECT Id FROM realdata" + year_month + " ORDER BY Id DESC LIMIT 1" ;
                string idExist = "", idExist1 = "", idExist2 = "";
                try
                {
                    sqlconn.Open();
                    MySqlDataAdapter adapter1 = new MySqlDataAdapter(sqlselect, sqlconn);
                    DataSet dataset = new DataSet();
                    adapter1.Fill(dataset);
                    sqlconn.Close();
                    int rowscount = dataset.Tables[0].Rows.Count;
                    if (rowscount <= 0)
                    {
                        idExist = "no Data";
                    }
                    else
                    {
                        idExist = dataset.Tables[0].Rows[0][0].ToString();
                    }
                    delay_ms(500);

                    sqlconn.Open();
                    MySqlDataAdapter adapter2 = new MySqlDataAdapter(sqlselect, sqlconn);
                    DataSet dataset1 = new DataSet();
                    adapter2.Fill(dataset1);
                    sqlconn.Close();  //closure after this operation
                    rowscount = dataset1.Tables[0].Rows.Count;

                    if (rowscount <= 0)
                    {
                        idExist1 = "no Data";
                    }
                    else
                    {
                        idExist1 = dataset1.Tables[0].Rows[0][0].ToString();
                    }
                    delay_ms(500);

                    sqlconn.Open();
                    MySqlDataAdapter adapter3 = new MySqlDataAdapter(sqlselect, sqlconn);
                    DataSet dataset2 = new DataSet();
                    adapter3.Fill(dataset2);
                    sqlconn.Close();  //closure after this operation
                    rowscount = dataset2.Tables[0].Rows.Count;

                    if (rowscount <= 0)
                    {
                        idExist2 = "no Data";
                    }
                    else
                    {
                        idExist2 = dataset2.Tables[0].Rows[0][0].ToString();
                    }


                    if (idExist==idExist1&&idExist1==idExist2)
                    {
                        outstring = "0";   //no new data , false
                    }
                    else
                    {
                        outstring = "1";   // data has updated , true
                    }
                }
                catch (Exception msg)
                {
                    string errMsg=msg.Message;
                    outstring = errMsg;
                }
            }

            return outstring;
        }


		[HttpGet]
		public string loadSystemType()
		{
			StringBuilder sbReadStr = new StringBuilder();
			string connstr=WebConStr.GetConnStr();
            MySqlConnection sqlconn = new MySqlConnection(connstr);

            string sqlselect = "SELECT keytype FROM licensekey WHERE id='1'" ;
		  	try
			{
				sqlconn.Open();
				MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();
				int cols=dataset.Tables[0].Columns.Count;
				int rowscount=dataset.Tables[0].Rows.Count;

				if (rowscount<=0)
				{
					sbReadStr.Append("0");
				}
				else
				{
				  sbReadStr.Append(dataset.Tables[0].Rows[0][0].ToString());
				}
		    }
		    catch (Exception msg)
			{
				sbReadStr.Append(msg.Message);
			}
			return sbReadStr.ToString();
		}
		
		[HttpGet]
		public string loadVersionType()
		{
			StringBuilder sbReadStr = new StringBuilder();
			string connstr=WebConStr.GetConnStr();
            MySqlConnection sqlconn = new MySqlConnection(connstr);

            string sqlselect = "SELECT versiontype FROM licensekey WHERE id='1'" ;
		  	try
			{
				sqlconn.Open();
				MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();
				int cols=dataset.Tables[0].Columns.Count;
				int rowscount=dataset.Tables[0].Rows.Count;

				if (rowscount<=0)
				{
					sbReadStr.Append("no Data");
				}
				else
				{
				  sbReadStr.Append(dataset.Tables[0].Rows[0][0].ToString());
				}
		    }
		    catch (Exception msg)
			{
				sbReadStr.Append(msg.Message);
			}
		
			return sbReadStr.ToString();
		}

		[HttpGet]
		public string loadSoftwareState()
		{
			StringBuilder sbReadStr =	 new StringBuilder();
			string connstr=WebConStr.GetConnStr();
            MySqlConnection sqlconn = new MySqlConnection(connstr);

            string sqlselect = "SELECT softwarestate FROM licensekey WHERE id='1'" ;
		  	try
			{
				sqlconn.Open();
				MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();
				int cols=dataset.Tables[0].Columns.Count;
				int rowscount=dataset.Tables[0].Rows.Count;

				if (rowscount<=0)
				{
					sbReadStr.Append("no Data");
				}
				else
				{
					sbReadStr.Append(dataset.Tables[0].Rows[0][0].ToString()); 
				}
				
		    }
		    catch (Exception msg)
			{
				sbReadStr.Append(msg.Message);
			}
		
			return sbReadStr.ToString();
		}


        [HttpGet]
        public string verify(string sso_token)
        {

            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (sso_token == null || sso_token == "")
            {
                dic.Add("code","301");
                dic.Add("msg","no token");
                return JsonConvert.SerializeObject(dic);
            }
            string toDecodeStr = Base64Decode(sso_token);
            string[] token = toDecodeStr.Split("_");
            if (token.Length !=3)
            {
                dic.Add("code","302");
                dic.Add("msg","token parameter error");
                return JsonConvert.SerializeObject(dic);
            }
            string userName = token[0];
            string rToken   = token[1];
            string tStamp  = token[2];
            bool bUserExist ;

            string connstr=WebConStr.GetConnStr();
			string sqlselect = "SELECT password,userrights,realname,phone FROM usermanagement WHERE username=@username";
            MySqlConnection sqlconn = new MySqlConnection(connstr);
            
			try
			{
				sqlconn.Open();
				MySqlCommand cmd = new MySqlCommand(sqlselect, sqlconn);
				cmd.Parameters.AddWithValue("@username", userName);
				MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
				DataSet dataset = new DataSet();
				adapter.Fill(dataset);
				sqlconn.Close();
				int rowscount = dataset.Tables[0].Rows.Count;
				if (rowscount > 0)
                {
                    bUserExist = true ;
				}
				else
				{
					bUserExist = false;
				}
			}
			catch (Exception msg)
			{
				// A database error returns the bare exception text, not JSON, so callers that
				// parse the reply as JSON will fail on it.
				return msg.Message;
			}

            // As in checkSSOLogin, a non-numeric stamp throws here, and invalid base64 throws
            // earlier, outside any try block.
            long timestamp = Convert.ToInt64(tStamp);
            DateTime dt = ConvertIntToDateTime(timestamp);
            TimeSpan ts = DateTime.Now - dt;
            double tsDoubleInSeconds = ts.TotalSeconds ;
            bool bInTime ;
            if (tsDoubleInSeconds<=300 && tsDoubleInSeconds>=0)
            {
                bInTime = true ;
            }
            else
            {
                bInTime = false ;
            }
            if (bInTime && bUserExist)
            {
                dic.Add("code","200");
                dic.Add("msg","login successfully");
            }
            else
            {
                if (!bUserExist)
                {
                    dic.Add("code","401");
                    dic.Add("msg","user name not exists");
                }
                else if (!bInTime)
                {
                    dic.Add("code","402");
                    dic.Add("msg","time out");
                }
                else 
                {
                    dic.Add("code","403");
                    dic.Add("msg","fail to login");
                }
            }
            return JsonConvert.SerializeObject(dic);
        }


        // for heart beat
        [HttpGet]
        public string HeartBeat()
        {
            // A fixed reply, with no session or database access.
            return "HBOK";
        }

        // login free check
        [HttpGet]
        public string checkLoginFree()
        {
            string resultStr = "false";
            string connstr=WebConStr.GetConnStr();
            string sqlselect = "SELECT configname,configvalue FROM systemconfig WHERE configname='loginfree' ORDER BY id DESC LIMIT 1";

            MySqlConnection sqlconn = new MySqlConnection(connstr);
            try
            {
                sqlconn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                sqlconn.Close();
                int rowscount = dataset.Tables[0].Rows.Count;

                if (rowscount <= 0) resultStr = "false";
                else
                {
                    if (string.Equals(dataset.Tables[0].Rows[0][0].ToString(), "loginfree", StringComparison.OrdinalIgnoreCase) && dataset.Tables[0].Rows[0][1].ToString() == "true")
                    {
                        HttpContext.Session.SetString("username","admin");
                        HttpContext.Session.SetString("password","admin");
                        HttpContext.Session.SetString("userrights","管理员");
                        HttpContext.Session.SetString("realname","admin");
                        HttpContext.Session.SetString("phone","-");

                        HttpContext.Session.SetString("sc","distributor");
                        HttpContext.Session.SetString("lk","/Default.html");
                        resultStr = "true";
                    }
                    else
                    {
                        resultStr = "false";
                    }
                }
            }
            catch (Exception msg)
            {
                resultStr = msg.Message;
            }

			return resultStr;
        }

        private void delay_ms(int ms) 
        { 
            DateTime dt = DateTime.Now; 
            while (DateTime.Now - dt <= TimeSpan.FromMilliseconds(ms)) continue ; 
        }


        private string loadSystemStatus()
        {
            string lStatus, lDays, cStatus, strStatus;
            string connstr=WebConStr.GetConnStr();
            MySqlConnection sqlconn = new MySqlConnection(connstr);
            string sqlselect = "SELECT * FROM licensekey LIMIT 1";

            try
            {
                sqlconn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                sqlconn.Close();

                int rowscount = dataset.Tables[0].Rows.Count;

                if (rowscount <= 0)
                {
                    lStatus = "0";
                    lDays = "0";
                }
                else
                {
                    // The first licensekey row counts as licensed only if column 2 is "1". Column
                    // 3 then supplies the days value as stored, otherwise the days value is "0".
                    if (dataset.Tables[0].Rows[0][2].ToString() == "1")
                    {
                        lStatus = "1";
                        lDays = dataset.Tables[0].Rows[0][3].ToString();
                    }
                    else
                    {
                        lStatus = "0";
                        lDays = "0";
                    }
                }
            }
            catch (Exception msg)
            {
                // On failure the exception message takes the place of the status, and callers
                // treat anything other than "1" as not ready.
                lStatus = msg.Message;
                lDays = "0";
            }

            sqlselect = "SELECT * FROM inverterconfig";
            try
            {
                sqlconn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sqlselect, sqlconn);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                sqlconn.Close();

                int rowscount = dataset.Tables[0].Rows.Count;

                // Any row in inverterconfig marks the configuration as done. No column values are
                // examined.
                if (rowscount <= 0)
                {
                    cStatus = "0";
                }
                else
                {
                    cStatus = "1";
                }
            }
            catch (Exception msg)
            {
                cStatus = msg.Message;
            }

            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();

            dic.Add("licenseStatus", lStatus);
            dic.Add("licenseDays", lDays);
            dic.Add("configStatus", cStatus);
            strStatus = JsonConvert.SerializeObject(dic);
            return strStatus;
        }
        private string currentYearMonth()
        {
			return (DateTime.Now.ToString("yyyy_MM"));
		}

        private String Base64Decode(string Message)
        {
            byte[] outputb = Convert.FromBase64String(Message);
            return Encoding.Default.GetString(outputb);
        }

        private DateTime ConvertIntToDateTime(long time)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            DateTime dtResult = dtStart.AddMilliseconds(time);
            return dtResult;
        }
        
        private string HttpGetInfo(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "*/*";
            request.Timeout = 15 * 1000;
            request.AllowAutoRedirect = false;
            WebResponse response = null;
            string responseStr = null;

            try
            {
                response = request.GetResponse();

                if (response != null)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    responseStr = reader.ReadToEnd();
                    reader.Close();
                }

                return responseStr;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                request = null;
                response = null;
            }
        }


        /// <summary>
        /// Matches the JSON keys written by loadSystemStatus, so it can be read back with
        /// JsonConvert.
        /// </summary>
        private class systemStatus
        {
            public string licenseStatus { get; set; }
            public string licenseDays { get; set; }
            public string configStatus { get; set; }

        }

        /// <summary>
        /// The expected shape of the remote verify reply: a code, where "200" means success, and a
        /// msg.
        /// </summary>
        private class sourceResp
        {
            public string code { get; set; }
            public string msg { get; set; }
        }

		/// <summary>
		/// Row 0 is the no-account message, row 1 the licence and configuration message, and row 2
		/// the wrong-password message. Column 0 or 1 is chosen by the sysLan value in UserLogin.
		/// </summary>
		private class nameArr
		{
			public static string[,] titles = {{"用户名不存在!", "The account does not exist!"},
    			                              {"请使用管理员账号登录并完成授权和设备配置！", "Please log in with an administrator account and complete license and device configuration!"},
								              {"密码错误！", "Wrong password!"}
											 };
		}

        private class serviceWhitelist
        {
            public static string[] wList = {"PIS", "productLine"} ;
        }

    }   

}
