using System;
using WatiN.Core;
using NUnit.Framework;
using System.Xml;
using System.Diagnostics;
using System.Threading;

namespace OrkutBirthdayScrap
{
	
	/// <summary>
	/// Console entry point that drives Internet Explorer through WatiN. Steps run in order:
	/// single-instance check, read the XML input, log out any existing session, log in, post to
	/// each birthday friend, then log out.
	/// </summary>
	class OrkutBirthdayScrap
	{
		/// <summary>
		/// Named mutex shared by every process on the machine. The name string is what makes copies
		/// see each other, so all copies must use the same name. It is created unowned, so the
		/// first WaitOne takes it.
		/// </summary>
		static Mutex mutex = new Mutex(false,"birthdayscrap.example");
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			
            // Waits up to three seconds before giving up, which lets a copy that is just finishing
            // release the mutex first.
            bool mutextaken = mutex.WaitOne(TimeSpan.FromSeconds(3), false);
            if (!mutextaken)
            {
                Console.WriteLine("Another instance of the app is running. Bye!");
               
            }
            else
            {
                Console.WriteLine("Automatic Birthday Scrap to Orkut Friends Using WATiN Is Running!!! Please visit http://birthdayscrap.example for more information");

			//turning make new IE instances visible false
			WatiN.Core.IE.Settings.MakeNewIeInstanceVisible = false;
			
			/*Creating a WATiN IE Object*/
			IE ie = new IE();
			
			/* Array username is holding the username , password and scrap which are read dynamically into the program from an XML file*/
			
			String[] userinput = new String[3];
			try
			{
			    //Creating an input filename stream to which I am using a reader
			    String inputfilename = System.IO.Path.Combine(Environment.CurrentDirectory, "UserInputData.xml");
                XmlTextReader reader = new XmlTextReader(inputfilename);
                // With no resolver, DTDs and external entities in the input file are not fetched.
                reader.XmlResolver = null;

                //Reading input from the XML file and adding them into an array for use into the WATiN script
                reader.Read();
                // Text nodes fill the array in document order: username first, then password, then
                // greeting. A fourth text node throws IndexOutOfRangeException, which the catch
                // below handles. A missing node leaves its slot null.
                int i = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        userinput[i] = reader.Value;
                        i++;
                    }
                }
			}
			catch(Exception e)
			{
			    ie.Close();
			    Console.WriteLine("Some problem has occured.Please Run this application once again");
			    mutex.ReleaseMutex();
			    return;
			}
			
             
            /*Start of the try-catch block*/
			
			/* First we will navigate to the orkut login page and check whether there is a user already logged in , 
			 * if true then we will log out that user else we will skip the logout*/
			try
			{
				/* Go to the orkut login page */
	            ie.GoTo("https://www.orkut.com");
	            
	            //Wait till the complete loading of the page to a new window
	            ie.WaitForComplete();
	            
	            //Check whether the orkut's main frame exists and in that frame whether a logout link exists
	            Assert.IsTrue(ie.Frame("orkutFrame").Link(Find.ByText("Logout")).Exists);
	           
	            //Click the logout link to log out the existing logged out user
	            ie.Frame("orkutFrame").Link(Find.ByText("Logout")).Click();
	            
	            //Wait for the page to completely load before moving on to further code
	            ie.WaitForComplete();
	        }
			catch(Exception e1){}
			
			/*Second we will try to log in with the new user , take the permission to access the google accounts , check whether there is any birthday coming up this week on // Orkut , if there is any then click on the user name , check whether there is any icon on their photo that suggests whether it is his/her 
			 * birthday or not , and for ensuring a proper targeting of the user id check whether there is a link with text "leave a scrap" , if yes then only we will scrap that user
			 * , this was done to recognize someone who has turned off his/her scrap privacy option , because usually the above profile pic icon is present even if the users turn off the scrap option ,
			 * so if we don't check for the presence of the "leave a scrap" link then an error will occur , so to ensure error free execution we will use this checking link
			 * 
			*/
			String gridclass = "boxgrid";
			String scraplinktext = "leave a scrap";
			int j;
			Div friendbox;
			try
			{
				//Entering the username stored in array
				ie.TextField("Email").TypeText(userinput[0]);
				
				//Entering the password stored in array
				ie.TextField("Passwd").TypeText(userinput[1]);

				//Clicking the login button
				ie.Button(Find.ByName("signIn")).Click();
				
				//Wait for complete loading of the page
				ie.WaitForComplete();
				//Checking the page flow to know whether the user has entered the correct username and password
				String page_flow = ie.Url;
				
				// Exact string comparison. Any other landing URL, such as a failed login or a
				// different host, takes the else branch and only closes the browser.
				if(page_flow == "http://www.orkut.co.in/Main#Home.aspx")  
				{
                
				//Check whether there is any birthday this week on Orkut
				if(ie.Frame("orkutFrame").Div("mbox").Table(Find.ByIndex(2)).Exists)
				    {
				    
				     // Entries are read at child indexes 0, 3, 6 and so on, three divs apart. The
				     // loop stops at the first index where no div exists.
				     j = 0;
				     friendbox = ie.Frame("orkutFrame").Div("mbox").Table(Find.ByIndex(2)).Div(Find.ByClass(gridclass)).Div(Find.ByIndex(j));

				//Looping through on each friends who have a birthday on this week on orkut                
				while(friendbox.Exists)
				{
				    //Check whether the friend has scrap option on                    
				    if(friendbox.Div(Find.ByIndex(1)).Link(Find.ByIndex(1)).Exists)
	                {
	                    
				        //Check whether the friend has turned on the scrap privacy of his profile pic
	                    Assert.IsTrue(friendbox.Div(Find.ByIndex(1)).Exists);
	                    
	                    //Double confirm whether this user exists whose link has the text "leave a scrap"
	                    Assert.AreEqual(scraplinktext,friendbox.Div(Find.ByIndex(1)).Link(Find.ByIndex(1)).Text);
	                    
	                    //Click to go into the scrappage page
				        friendbox.Div(Find.ByIndex(1)).Link(Find.ByIndex(1)).Click();
				        
				        //Wait for the loading of the page to complete
				        ie.WaitForComplete(); 
				        
				        //Check whether the text field to post the scrap exists
				        Assert.IsTrue(ie.Frame("orkutFrame").TextField("scrapText").Exists);
				        
				        //Type the scrap message that was input in the XML file
				        ie.Frame("orkutFrame").TextField("scrapText").TypeText(userinput[2]);
				        
				        //Click the post scrap link
				        ie.Frame("orkutFrame").Link(Find.ByText("post scrap")).Click();
				        
				        //Wait for the loading of the page to complete
				        ie.WaitForComplete();
				        
				        //Click the link to go back to home page
				        ie.Frame("orkutFrame").Link(Find.ByText("Home")).Click();
				       
				        //Wait for the loading of the page to complete
				        ie.WaitForComplete();
	                }
				    
		         //This statement is for going to next birthday comin up on this week under the orkut boxgrid class
                j = j+3;
                // Queried again from the frame because the page was reloaded after going back
                // Home.
                friendbox = ie.Frame("orkutFrame").Div("mbox").Table(Find.ByIndex(2)).Div(Find.ByClass(gridclass)).Div(Find.ByIndex(j));
               }
				    }
				    
				    //Message shows if today is not your friend in this week
				    else
				    {
				        Console.WriteLine("Sorry Today you don't have any friend's birthday");
				    }
				    
				    
				    
				//This is the final step where we will log out after completing the Orkut Birthday task
				
			        //Clicking the logout link
				    ie.Frame("orkutFrame").Link(Find.ByText("Logout")).Click();
				    
				    //Wait for the old page to load
				    ie.WaitForComplete();
				    
				    //Closing the current IE window
				    ie.Close();
				    
				}
				
				//Closing the IE instance if the username and password does not match
				else
				{
				    ie.Close();
				}
			}
			catch(AssertionException e4)
			{
				   // A failed Assert skips this friend and all remaining ones and ends the run
				   // without any message.
				   ie.Close();
				   
			}
			catch(WatiN.Core.Exceptions.ElementNotFoundException e3)
			{
			    // A missing page element also ends the run silently. Only the general catch below
			    // prints a message.
			    ie.Close();
			}
			catch(Exception e5)
			{
			    Console.WriteLine("Some problem has occured.Please Run this application once again");
			    ie.Close();
			    
			}
			
			// The mutex is released before Kill ends the process, so a copy waiting on it takes it.
			mutex.ReleaseMutex();
			Process.GetCurrentProcess().Kill();
            }
		}
	}
}
