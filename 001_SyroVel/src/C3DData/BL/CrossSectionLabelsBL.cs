/*
 * Runs a Civil 3D section-view annotation command in two steps. GetCommandInput takes the
 * pickfirst selection or prompts for objects, then asks for a scale and multiplies it by 0.001.
 * GenerateAnnotations then handles each selected section view: it calls DeleteByXData under two
 * keys with the view's handle before collecting annotation data again. A failure is logged per
 * view, so one bad view does not stop the others.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.CrossSectionLabels;
using SyroVel.Services;
using System;

namespace SyroVel.C3DData.BL
{
  public class CrossSectionLabelsBL
  {
    private readonly CrossSectionLabelsM settings;
    private readonly ILogService logService = App.GetService<ILogService>();
    private readonly IC3DDataAccess cDataAccess = App.GetService<IC3DDataAccess>();
    /// <summary>
    /// The constructor overwrites this with its editor argument, though the initializer still reads
    /// the active document's editor first.
    /// </summary>
    private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
    const string MessageWrongSelectionR = "Failed to continue, wrong selection.\n";
    const string MessageInputSectionViewObjR = "\nSelect Section View objects to annotation: ";
    const string MessageInputScaleR = "Annotation scale(100, 200,...) :";
    const double scaleMultilpierR = 0.001;
    const string MessageFailedR = "Failed procceed section view {0}, {1}\n";

    public CrossSectionLabelsBL(CrossSectionLabelsM settings, Editor ed)
    {
      this.settings = settings;
      this.ed = ed;
    }

    public void GenerateAnnotations(CommandInputResultM input)
    {
      foreach (SectionView item in input.SelectedSectionViews)
      {
        try
        {
          var sectionView = new SectionViewBL(item, input.ScaleNormalized);
          _ = cDataAccess.DeleteByXData(AppConstants.XDATA_C3D_HANDLE, item.Handle.ToString());
          // The deletes run before CollectAnnotationsData, so output from an earlier run for this
          // handle is cleared before new data is built.
          _ = cDataAccess.DeleteByXData("SectionViewComponents", item.Handle.ToString());
          sectionView.CollectAnnotationsData();
        }
        catch (Exception ex)
        {
          logService.Err(string.Format(MessageFailedR, item.Name, ex.Message) + "\n\n\n");
        }
      }
    }

    public CommandInputResultM GetCommandInput()
    {
      var res = new CommandInputResultM();
      var selection = GetSelection();
      if (selection.Status != PromptStatus.OK)
        throw new Exception(MessageWrongSelectionR);
      res.SelectedObjects = selection.Value;
      res.ScaleRaw = GetScale();
      // For example, a typed scale of 200 becomes 0.2.
      res.ScaleNormalized = res.ScaleRaw * scaleMultilpierR;
      // If validation fails this returns null, so the caller must check for null before calling
      // GenerateAnnotations.
      if (!res.ValidateInput())
        return null;
      return res;
    }

    private PromptSelectionResult GetSelection()
    {
      var Res = ed.SelectImplied();
      // A status of Error is treated as no pickfirst set, so the user is prompted; otherwise the
      // implied selection is used and then cleared.
      if (Res.Status == PromptStatus.Error)
      {
        var opts1 = new PromptSelectionOptions
        {
          MessageForAdding = MessageInputSectionViewObjR,
        };
        Res = ed.GetSelection(opts1);
      }
      else
        ed.SetImpliedSelection((SelectionSet)null);
      return Res;
    }
    private double GetScale()
    {
      double Res = settings.Scale;
      var promtDo = new PromptDoubleOptions(MessageInputScaleR)
      {
        DefaultValue = settings.Scale,
      };
      var resDo = ed.GetDouble(promtDo);
      // A cancelled or invalid entry keeps the stored scale, and either value is saved back to the
      // settings as the next default.
      if (resDo.Status== PromptStatus.OK)
        Res = resDo.Value;
      settings.Scale = Res;
      return Res;

    }
  }
}
