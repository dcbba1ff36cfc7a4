using System;

namespace Common
{
	// *****************************************************************
	// Class CopyDataObjectData
	// Data sent on a channel, together with the channel name and the time it was sent.
	// *****************************************************************
	[Serializable()]internal class CopyDataObjectData
	{
		public object Data;
		public DateTime Sent; // Time sent.
		public string Channel; // Channel sent on.		
		public CopyDataObjectData(object data,string channel)
		{
			Data = data;
			// Only the runtime type of the object is checked here. A null data throws when GetType
			// is called, before this check is reached.
			if(!data.GetType().IsSerializable)
			{
				// We need this before we can serialize.
				throw(new ArgumentException("Data object must be serializable.","data"));
			}
			Channel = channel;
			Sent = DateTime.Now;
		}
	}// end class CopyDataObjectData

	// *****************************************************************
	// Class DataReceivedEventArgs.
	// Encapsulates Data from the sender, The channel it arrived on (on the receiving end)
	// and the time it was sent.
	// *****************************************************************
	public class DataReceivedEventArgs
	{
		/// <summary>
		/// The channel name and receive time are set on the receiving side. Sent comes from the
		/// sender.
		/// </summary>
		private string channelName="";
		private object data = null;
		private DateTime sent;
		private DateTime received;

		// Properties.
		// ------------
		public string ChannelName{get{return channelName;}}		
		public object Data{get{return data;}}		
		public DateTime Sent{get{return sent;}}		
		public DateTime Received{get{return received;}}	

		// Create instance.
		// -----------------
		internal DataReceivedEventArgs(string channelName,object data,DateTime sent)
		{
			this.channelName = channelName;
			this.data = data;			
			this.sent = sent;
			received = DateTime.Now;
		}
	}// end class DataReceivedEventArgs.
	
	//*****************************************************************
	// Class CopyDataChannels	
	// Container for CopyData Channels.
	// It also derives from DictionaryBase and provides an indexer (string) for accessing
	// channel instances.
	//*****************************************************************
	public class CopyDataChannels : System.Collections.DictionaryBase
	{
		private System.Windows.Forms.NativeWindow owner;
		/// <summary>
		/// This enumerates the channels themselves, not DictionaryEntry pairs.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator(){return Dictionary.Values.GetEnumerator();}
		public CopyDataChannel this [int index]
		{
			get 
			{
				CopyDataChannel ret = null;
				// The position is 1-based: index 1 gives the first channel, and 0 or an index past
				// the end gives null.
				int i=0;
				foreach(CopyDataChannel channel in Dictionary.Values)
				{
					i++;
					if(i==index)
					{
						ret = channel;
						break;
					}
				}
				return ret;
			}
		
		}
		/// <summary>
		/// Returns null for a name that is not present.
		/// </summary>
		public CopyDataChannel this [string channelName]
		{
			get { return ((CopyDataChannel) (Dictionary[channelName]));}
		}

		// Add or Remove channel by name.
		public void Add(string channelName)
		{
			CopyDataChannel newChannel = new CopyDataChannel(owner,channelName);
			// Adding a name that already exists throws ArgumentException.
			Dictionary.Add(channelName,newChannel);
		}
		public void Remove(string channelName)
		{
			// Removing an absent name does nothing. A removed channel is disposed in
			// OnRemoveComplete.
			Dictionary.Remove(channelName);
		}

		// Does this channel exist.?
		// --------------------------
		public bool Contains(string channelName)
		{
			return Dictionary.Contains(channelName);
		}

		// Tidy up.
		// ----------
		protected override void OnClear()
		{
			// We contain something needing to be "removed/disposed when we are
			// destroyed.
			foreach(CopyDataChannel channel in Dictionary.Values) channel.Dispose();
			// Every channel is disposed before the dictionary is emptied.
			base.OnClear ();
		}
		protected override void OnRemoveComplete(object key, object data)
		{
			((CopyDataChannel) data).Dispose();
			base.OnRemove (key, data);
		}

		// Called when our owner wants to recreate its handle ie. RecreateHandle.
		// ----------------------------------------						
		public void OnHandleChange()
		{					
			// Forwards the change to every channel.
			foreach(CopyDataChannel channel in Dictionary.Values) channel.OnHandleChange();
		}

		// This can only be indirectly instantiated.
		// -------------------------------
		internal CopyDataChannels(System.Windows.Forms.NativeWindow owner)
		{
			// The owner window is passed to each channel created by Add.
			this.owner = owner;
		}// end constructor.	
	}// end class CopyDataChannels.	

} //end namespace Common.
