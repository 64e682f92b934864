/*
 * Runs a read or write sequence against an ECU one step at a time through the car API, and reports
 * progress and results on the form. The read and write click handlers only build the list of
 * exchange storages and reset currentIndex and stepInFlight. Each later RunExchange call sends the
 * step at currentIndex. The API's step and result callbacks marshal onto the UI thread: the step
 * callback updates the progress bar, and the result callback calls BeginExchange, which either
 * advances to the next step or ends the sequence. The stopwatch and RefreshTimer run from the
 * first step until the sequence ends.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

namespace ML2Mini
{
  public partial class ML2Mini: Form
  {
    /// <summary>
    /// Starts the step at currentIndex. Callers must set exchangeStorages, currentIndex and clear
    /// stepInFlight first; while stepInFlight is true a step is in flight and further calls return at
    /// once.
    /// </summary>
    private void RunExchange()
    {
      // A null or empty list means no sequence is loaded, so there is nothing to send.
      if(exchangeStorages == null)
        return;
      if(exchangeStorages.Count == 0)
        return;
      if(stepInFlight)
        return;
      // A step whose storage holds no items is not sent, and because currentIndex does not
      // advance, every later call stops at the same step.
      if(exchangeStorages[currentIndex].count == 0U)
        return;
      // The stopwatch restarts only at the first step, so it times the whole sequence rather than
      // one step.
      if(currentIndex == 0)
      {
        stopwatch.Reset();
        stopwatch.Start();
      }
      RefreshTimer.Enabled = true;

      // Only the first item of the step decides the protocol; a script item is evaluated first,
      // and the type of the data it returns decides instead.
      CarExchangeStorageLib.IExchangeData rawData = (CarExchangeStorageLib.IExchangeData)exchangeStorages[currentIndex].get_Items(0U);
      if(rawData.Type == CarExchangeStorageLib.Packet_PacketType.PACKET_TYPE_SCRIPT)
      {
        rawData = (CarExchangeStorageLib.IExchangeData)(rawData as CarExchangeStorageLib.IScriptableExchangeData).Evaluate();
      }

      bool asyncResult = false;
      // A null here comes from Evaluate, and in that case the connection's configured protocol
      // chooses the exchange routine.
      if(rawData == null)
      {
        CarAPILib.ProtocolType protocolType = connectionControl.ProtocolType;
        switch(protocolType)
        {
          case CarAPILib.ProtocolType.PROTO_ISOTP: asyncResult = TryIso15765Exchange(); break;
          case CarAPILib.ProtocolType.PROTO_KWP2000: asyncResult = TryKwp2000Exchange(); break;
          case CarAPILib.ProtocolType.PROTO_SCRIPT: asyncResult = TryScriptExchange(); break;
        }
      }
      else
      {
        // Packet types other than these two leave asyncResult false and fall through to the error
        // report below.
        CarExchangeStorageLib.Packet_PacketType type = rawData.Type;
        if(type == CarExchangeStorageLib.Packet_PacketType.PACKET_TYPE_KWP2000)
        {
          asyncResult = TryKwp2000Exchange();
        }
        else if(type == CarExchangeStorageLib.Packet_PacketType.PACKET_TYPE_ISO15765)
        {
          asyncResult = TryIso15765Exchange();
        }
      }

      // Success here only means the request was accepted; the outcome arrives later through
      // PostResultUpdate, and stepInFlight blocks a resend until then.
      if(asyncResult)
      {
        stepLabel.Text = (currentIndex+1) + "/" + exchangeStorages.Count;
        stepInFlight = true;
        return;
      }

      // The message has no separating spaces. For example, step 3 of 5 with the error "timeout"
      // shows "[SENT]3of5 (timeout".
      string errorText = (string)carApi.GetLastErrorDescription();
      object[] args = new object[5];
      args[0] = Constants.SENT;
      args[1] = currentIndex+1;
      args[2] = Constants.OF;
      args[3] = exchangeStorages.Count;
      args[4] = "" == errorText ? "" : " (" + errorText;
      StopExchangeTimer();
      MessageBox.Show(string.Concat(args));
      // Clearing the list makes later RunExchange calls return at once until a new sequence is
      // loaded.
      exchangeStorages = null;
      stepInFlight = false;
    }

    /// <summary>
    /// Returns whether the API accepted the ISO-TP request for the current step, using the
    /// connection's functional and physical addressing; the casts throw if the connection does not
    /// implement these interfaces.
    /// </summary>
    private bool TryIso15765Exchange()
    {
      CarAPILib.IISO15765 isoConnectionControl = ((CarAPILib.IISO15765)(connectionControl));
      CarAPILib.IISOTP isotpExchange = ((CarAPILib.IISOTP)(connectionControl.Exchange));
      // No data object is passed, so the step and result updates differ from the end-of-sequence
      // marker that PostStepUpdate and PostResultUpdate skip.
      if(!isotpExchange.ProcessExchangeISOTPRequest(((CarAPILib.IExchangeStorage)(exchangeStorages[currentIndex])), null, false
        , isoConnectionControl.FunctionalAddressing, isoConnectionControl.PhysicalAddressing))
        return false;
      return true;
    }

    /// <summary>
    /// Same pattern as the ISO-TP routine, but through the KWP2000 interfaces and addressing.
    /// </summary>
    private bool TryKwp2000Exchange()
    {
      CarAPILib.IKWP2000 kwpConnectionControl = ((CarAPILib.IKWP2000)(connectionControl));
      CarAPILib.IKWP2000Exchange kwpExchange = ((CarAPILib.IKWP2000Exchange)(connectionControl.Exchange));
      if(!kwpExchange.ProcessExchangeKWP2000Request(((CarAPILib.IExchangeStorage)(exchangeStorages[currentIndex])), null, false
        , kwpConnectionControl.FunctionalAddressing, kwpConnectionControl.PhysicalAddressing))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Script exchanges pass no addressing, only the current storage.
    /// </summary>
    private bool TryScriptExchange()
    {
      CarAPILib.IScript scriptConnectionControl = ((CarAPILib.IScript)(connectionControl));
      CarAPILib.IScriptExchange scriptExchange = ((CarAPILib.IScriptExchange)(connectionControl.Exchange));
      if(!scriptExchange.ProcessExchangeScript(((CarAPILib.IExchangeStorage)(exchangeStorages[currentIndex])), null, false))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Called by the API with a 0-based index; Invoke runs the update on the UI thread and waits
    /// for it, and the progress shows the index 1-based.
    /// </summary>
    private void PostStepUpdate(CarAPILib.IExchangeStorage p_pExchangestorageRead, object p_pDataToRead, uint p_ulSequenceIndex, uint p_ulSequenceSize)
    {
      if(((string)p_pDataToRead != CarExchangeStorageLib.Packet_PacketType.PACKET_TYPE_END_OF_SEQUENCE.ToString()))
      {
        this.Invoke(new MethodInvoker(() => UpdateProgress((p_ulSequenceIndex + 1), p_ulSequenceSize)));
      }
    }

    /// <summary>
    /// Routes the validation result into BeginExchange on the UI thread, which decides whether to
    /// advance or stop.
    /// </summary>
    private void PostResultUpdate(CarAPILib.IExchangeStorage p_pExchangestorageWrite, object p_pDataToRead, bool p_bValidated)
    {
      if(((string)p_pDataToRead != CarExchangeStorageLib.Packet_PacketType.PACKET_TYPE_END_OF_SEQUENCE.ToString()))
      {
        this.Invoke(new MethodInvoker(() => BeginExchange(p_bValidated)));
      }
    }

    private void UpdateProgress(uint CurrentIndex, uint TotalIndex)
    {
      // Integer division truncates: step 3 of 8 gives 300 / 8 = 37. A TotalIndex of zero would
      // throw.
      int percentage = ((int)(((CurrentIndex * 100) / TotalIndex)));
      progressBar.Value = percentage;
      statusLabel.Text = percentage + " % (" + CurrentIndex + "/" + TotalIndex + ")";
    }

    /// <summary>
    /// On success it advances currentIndex and clears stepInFlight so the next RunExchange call sends
    /// the following step; after the last step it clears the sequence.
    /// </summary>
    private void BeginExchange(bool succeeded)
    {
      if(succeeded)
      {
        // With 4 steps, success at index 2 moves to index 3, while success at index 3 finishes the
        // sequence.
        if(((exchangeStorages != null) && ((currentIndex < (exchangeStorages.Count - 1)))))
        {
          currentIndex ++;
          stepInFlight = false;
          return;
        }
        exchangeStorages = null;
        stepInFlight = false;
        stepLabel.Text = "";
        StopExchangeTimer();
        MessageBox.Show("Sequence finished");
        return;
      }

      // The timer stops before the dialog, so the stopwatch keeps the time of the failure.
      StopExchangeTimer();
      string errorText = (string)carApi.GetLastErrorDescription();
      string errorPart = "" == errorText ? "" : " (" + errorText;
      if((exchangeStorages == null))
      {
        MessageBox.Show("Sequence failed" + errorPart);
      }
      else
      {
        // With an error text the prompt reads like "[SENT]2of4 (timeout) failed. Continue?"; the
        // sequence is abandoned whichever button is chosen.
        DialogResult result = MessageBox.Show(
          Constants.SENT + (currentIndex+1) + Constants.OF + exchangeStorages.Count + errorPart + ") failed. Continue?",
          Constants.Errors.ERROR_CAPTION, MessageBoxButtons.YesNo);
        if((result == DialogResult.Yes))
        {
          // Choosing Yes saves and opens a log file.
          Service service = new Service(true, connectionControl);
          service.SaveAndOpenLogFile();
        }
      }
      exchangeStorages = null;
      stepInFlight = false;
      stepLabel.Text = "";
    }

    private void StopExchangeTimer()
    {
      stopwatch.Stop();
      RefreshTimer.Enabled = false;
    }

    private void OnReadClick(object sender, EventArgs e)
    {
      List <CarExchangeStorageLib.IExchangeStorage> tmpExchangeStorageSequence;
      if((ecuHelper == null))
      {
        MessageBox.Show("No ECU configuration available.", Constants.Errors.ERROR_CAPTION);
        return;
      }
      // The default name is the chosen ECU type plus a timestamp such as "_20240131_142500".
      saveFileDialog.FileName = EcuTypeComboBox.Text + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
      if((saveFileDialog.ShowDialog() != DialogResult.OK))
        return;
      tmpExchangeStorageSequence = new List<CarExchangeStorageLib.IExchangeStorage>();
      // The list is filled by reference; it is only stored here, and sending starts on a later
      // RunExchange call.
      if((ecuHelper.GenerateReadSequence(ref tmpExchangeStorageSequence, saveFileDialog.FileName) == false))
      {
        MessageBox.Show("Please load a valid xml file.");
        return;
      }

      else
      {
        // The index and flag are reset before the list is assigned, so the new sequence starts at
        // its first step.
        currentIndex = 0;
        stepInFlight = false;
        exchangeStorages = tmpExchangeStorageSequence;
      }
    }

    private void OnWriteClick(object sender, EventArgs e)
    {
      byte[] streamArray;
      if((ecuHelper == null))
      {
        MessageBox.Show("No ECU configuration available.", Constants.Errors.ERROR_CAPTION);
        return;
      }
      if((openFileDialog.ShowDialog() != DialogResult.OK))
        return;
      // The whole file is read into memory; the length is cast to int.
      BinaryReader streamReader = new BinaryReader(File.OpenRead(openFileDialog.FileName), Encoding.Default);
      streamArray = streamReader.ReadBytes((int)streamReader.BaseStream.Length);
      streamReader.Close();
      List <CarExchangeStorageLib.IExchangeStorage> sequence = new List<CarExchangeStorageLib.IExchangeStorage>();
      try
      {
        // Generation failures come back either as false or as an exception, and in both cases no
        // sequence is stored.
        if(ecuHelper.GenerateWriteSequence(ref sequence, streamArray, openFileDialog.FileName) == false)
        {
          MessageBox.Show("Please load a valid xml file.");
          return;
        }
      }

      catch(System.Exception ex)
      {
        // Logs the exception together with the file name and its raw bytes, then leaves the
        // current state unchanged.
        ServiceAPILib.CoLogHelper coLogHelper = new ServiceAPILib.CoLogHelperClass();
        coLogHelper.Log(ServiceAPILib.LogStringType.LOGSTRINGTYPE_ERROR, "Exception while creating script file: " + ex);
        coLogHelper.WriteScriptFileErrorToLog(openFileDialog.FileName, streamArray);
        return;
      }
      currentIndex = 0;
      stepInFlight = false;
      exchangeStorages = sequence;
    }
  }

  /// <summary>
  /// These message pieces are concatenated with no spaces, as in "[SENT]2of4".
  /// </summary>
  public class Constants
  {
    public class Errors
    {
      public const string ERROR_CAPTION = "Error";
    }

    public const string SENT = "[SENT]";
    public const string OF = "of";
  }
}
