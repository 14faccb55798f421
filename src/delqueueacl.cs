/*
 * Removes one access-control entry from a queue on a messaging realm, as a command-line tool. Main
 * builds the object, whose constructor parses four arguments into fields, connects, waits for the
 * namespace and then walks it recursively. Each leaf that is not a channel and whose absolute path
 * equals the queue name has the entry name@host removed. Fields set by getOptions are read later
 * by the walk and removal, so parsing must come first; errors are printed, not rethrown.
 */
using System;
using com.lanritro.nirvana.client;
using System.Collections;

namespace com.lanritro.nirvana.nAdminAPI.apps {   

public class delqueueacl {
    private String realm;
    private String name;
    private String host;
    private String queueName; 
    private nSessionAttributes attr = null;
    private nRealmNode node = null;

	public delqueueacl(string[] args) {
     try { 

        // getOptions exits the process on bad input, so the later steps can rely on all four
        // fields being set.
        getOptions(args);
        Console.WriteLine("Connecting to "+realm);
        attr = new nSessionAttributes(realm);
        node = new nRealmNode(attr);
		// Returns when not authorised; the finally below closes the node.
		if (!node.isAuthorised())
		{
			Console.WriteLine("User not authorised on this node " + realm);
			return;
		}
	
		// Waiting here lets the walk see the whole namespace rather than a partly loaded one.
		node.waitForEntireNameSpace();

        searchNode(node);
		  
      } 
      catch (Exception e)
      { 
        Console.WriteLine(e.Message);
      }
      finally
      {
        // node stays null if connecting failed, hence the check.
        if (node != null) node.close();
      }
   }
   
	/// <summary>
	/// The subject is built as name@host, so user "bob" with host "hostA" gives "bob@hostA".
	/// </summary>
	public virtual void removeSubject(nRealmNode p_node, nLeafNode p_leaf)
	{
		try 
		{
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
			Console.WriteLine("Removing ACL entry for queue " + p_leaf.getAttributes().getName() + " on realm "
					+ p_node.Name);
			Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");

			Console.WriteLine("Removing entry for " + name + "@" + host);
			// A failure here is printed and the walk moves on to the next node.
			p_leaf.removeACLEntry(new nACLEntry(name + "@" + host));
			dump();
		} 
		catch (Exception e) 
		{
			Console.WriteLine(e.Message);
		}
  	}

    /// <summary>
    /// Depth-first: a nested realm restarts through searchNode as its own realm, while a container
    /// recurses with the current realm, so removeSubject gets the realm holding the leaf.
    /// </summary>
    private void searchNodes(nRealmNode p_node, IEnumerator nodes) 
    {    
        while (nodes.MoveNext()) 
        {
            Object node = nodes.Current;
			if (node is nLeafNode) 
			{
				nLeafNode leaf = (nLeafNode) node;
				string nodeName = leaf.getAbsolutePath();
				
				Console.WriteLine("Found queue " + nodeName);

				// Channels are printed as found queues too, but only a non-channel whose full path
				// exactly equals the argument is changed; every such match is handled.
				if (!leaf.isChannel() && nodeName.Equals(queueName))
				{
					removeSubject(p_node, leaf);
				}

			} 
			else if (node is nRealmNode) 
			{
				searchNode((nRealmNode) node);			
			} 
			else if (node is nContainer) 
			{
				nContainer dir = (nContainer) node;
				searchNodes(p_node, dir.getNodes());
			} 

        }
    }
	
	private void searchNode(nRealmNode p_node) 
	 {
       try 
       {               
            // An exception here ends this realm's walk only, so a parent realm's loop carries on.
            searchNodes(p_node, p_node.getNodes());
       } catch (Exception e) {
           Console.WriteLine(e.Message);
       }
   }

	public virtual void setSubject(string p_name, string p_host)
	{
		name = p_name;
		host = p_host;
	}

    public virtual void dump() 
	{
        Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
        Console.WriteLine("NAME                   : "+name);
        Console.WriteLine("HOST                   : "+host);
        Console.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
    }
   
    public virtual void getOptions(String[]args) {
        // Fewer than four arguments print usage and exit with code 1; extra arguments are ignored.
        if (args == null || args.Length < 4) {
            Usage();
            Environment.Exit(1);
        }

        realm = args[0];
        if (realm == null)
        {
            Usage();
            Environment.Exit(1);
        }

        name = args[1];
        if (name == null)
        {
            Usage();
            Environment.Exit(1);
        }

        host = args[2];
        if (host == null)
        {
            Usage();
            Environment.Exit(1);
        }

        queueName = args[3];
        if (queueName == null)
        {
            Usage();
            Environment.Exit(1);
        }
    }
    private static void Main(String[]args) {
        new delqueueacl(args);
        // Exit code is 0 even after a printed error or an unauthorised return.
        Environment.Exit(0);
    }
    
    private static void Usage() {
        Console.WriteLine("Usage ...\n");
        Console.WriteLine("ndelqueueacl <rname> <user> <host> <queue name> \n");
        Console.WriteLine("<Required Arguments> \n");
        Console.WriteLine("<rname> - the rname of the server to connect to");
        Console.WriteLine("<user> - User name parameter for the queue to delete the ACL entry from");
        Console.WriteLine("<host> - Host name parameter for the queue to delete the ACL entry from");
        Console.WriteLine("<queue name> - Queue name parameter for the queue to delete the ACL entry from");
        Console.WriteLine("\n[Optional Arguments] \n");
        Console.WriteLine("\n\nNote: -? provides help on environment variables \n");
     }
   }    
}
