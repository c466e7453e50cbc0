/*
 * Drives a dialog that labels each vertex of a design TIN surface with its own elevation, the
 * elevation of an existing surface at the same plan position, and their difference. The
 * constructor loads the surface lists and the saved settings. The select commands close the
 * dialog, let the user pick in the drawing and reopen it through the PL service. Execute runs
 * AppLogic, which gathers vertex nodes, makes sure a layer and an annotative block with four
 * attribute tags exist, and inserts one block reference per node; it then saves the settings and
 * closes. The layer, erase and block-insert steps join a caller's transaction when one is open and
 * commit only one they start themselves.
 */
using System.Windows;

using SyroVel.Core.Catalogs.Texts;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.SurfacePointsAnnotation;
using SyroVel.Utils;

using CommunityToolkit.Mvvm.Input;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcEd = Autodesk.AutoCAD.EditorInput;
using AcGe = Autodesk.AutoCAD.Geometry;
using Ap = Autodesk.AutoCAD.ApplicationServices;
using Aut = Autodesk.AutoCAD.Runtime;
using AuCiDb = Autodesk.Civil.DatabaseServices;
using Cm = Autodesk.AutoCAD.Colors;
using Ed = Autodesk.AutoCAD.EditorInput;
using Wf = System.Windows.Forms;

namespace SyroVel.PL.ViewModels
{
	public class SurfacePointsAnnotationVM : BaseDialogVM, Core.Interfaces.ICommandInfo
	{
		/// <summary>
		/// Appended to SD.APP_NAME for the default Title, so the caption reads as the app name
		/// followed by this suffix.
		/// </summary>
		private const string DialogTitle = " - Surface Points Annotation";
		/// <summary>
		/// Settings persist in this file inside the app-data folder from AppPath; see the
		/// constructor and LoadDataFromSettingsFile.
		/// </summary>
		private const string FileNameSettingsDFile = "SurfacePointsAnnotationSettings.data";

		private const string ErrMsgSelectAlignment = "Failed selectin alignment: {0}";
		private const string t_ctrEdit_tb_DesignSurfaceName_Error_Message = "Failed Selecting design surface: {0}";
		private const string ErrMsgSelectingAnnotationAngle = "Failed Picking annotation angle: {0}";

		private const string MsgWrnMissingDesignSurfaceName = "Missing Surfase Name";
		private const string MsgWrnDesignSurfaceNameNotSpecified = "Design Surface Name not specified!";
		private const string MsgWrnMissingExistingSurfaceName = "Missing Eexisting Surfase Name";
		private const string MsgWrnExistingSurfaceNameNotSpecified = "Existing Surface Name not specified!";
		private const string MsgErrBlockCreating = "Error while creating different block";
		private const string MsgErrEraseByLayer = "Error while earasing by layer";
		private const string MsgErrLayerCreating = "Error while creating layer";

		private readonly string pathSettingsFile;
		private string _Title = $"{SD.APP_NAME}{DialogTitle}";
		public string Title
		{
			get => _Title;
			set
			{
				SetProperty(ref _Title, value);
				OnPropertyChanged(nameof(Title));
			}
		}

		/// <summary>
		/// Default only; the constructor replaces it with the version it is given, and
		/// GetDialogTitle shows it.
		/// </summary>
		private System.Version _Version = new(2024, 1, 1);
		public System.Version Version
		{
			get => _Version;
			set
			{
				SetProperty(ref _Version, value);
				OnPropertyChanged(nameof(Version));
			}
		}

		private double _Height = 590d;
		public double Height
		{
			get => _Height; set
			{
				SetProperty(ref _Height, value);
				OnPropertyChanged(nameof(Height));
			}
		}

		private double _Width = 800d;
		public double Width
		{
			get => _Width;
			set
			{
				SetProperty(ref _Width, value);
				OnPropertyChanged(nameof(Width));
			}
		}

		private double _minHeight = 590d;
		public double MinHeight
		{
			get => _minHeight;
			set
			{
				SetProperty(ref _minHeight, value);
				OnPropertyChanged(nameof(MinHeight));
			}
		}

		private double _minWidth = 600d;
		public double MinWidth
		{
			get => _minWidth;
			set
			{
				SetProperty(ref _minWidth, value);
				OnPropertyChanged(nameof(MinWidth));
			}
		}

		private SurfacePointsAnnotationCollectionsM _Collections;
		public SurfacePointsAnnotationCollectionsM Collections
		{
			get => _Collections;
			set
			{
				SetProperty(ref _Collections, value);
				OnPropertyChanged(nameof(Collections));
			}
		}

		private SurfacePointsAnnotationSettingsM _Settings;
		public SurfacePointsAnnotationSettingsM Settings
		{
			get => _Settings;
			set
			{
				SetProperty(ref _Settings, value);
				OnPropertyChanged(nameof(Settings));
			}
		}

		private bool _IsHelpEnabled;
		public bool IsHelpEnabled
		{
			get => _IsHelpEnabled;
			set
			{
				SetProperty(ref _IsHelpEnabled, value);
				OnPropertyChanged(nameof(IsHelpEnabled));
			}
		}

		/// <summary>
		/// The order matters: the collections must be loaded before LoadDataFromSettingsFile,
		/// because default settings are built from them when no settings file exists yet.
		/// </summary>
		public SurfacePointsAnnotationVM(System.Version version)
		{
			_Version = version;
			InitializeCommands();
			this.pathSettingsFile = Path.Combine(Utils.AppPath.AppDataGARVERADir, FileNameSettingsDFile) ?? "";
			WindowTitle = GetDialogTitle();
			_Collections = _c3dSrv.GetSurfacePointsAnnotationData()!;
			LoadDataFromSettingsFile();
			IsHelpEnabled = false;
		}

		#region Command
		public RelayCommand<object> SelectDesignSurfaceCmd { get; private set; }
		public RelayCommand<object> SelectExistingSurfaceCmd { get; private set; }

		public RelayCommand<object> SelectAlignmentCmd { get; private set; }
		public RelayCommand<object> SelectAnnotationAngleCmd { get; private set; }

		public RelayCommand<object> ExecuteCmd { get; private set; }
		public RelayCommand<object> CancelCmd { get; private set; }

		public override RelayCommand<object> HelpCmd { get; set; }
		public override RelayCommand<object> UrlOpenCmd { get; set; }

		private void InitializeCommands()
		{
			this.ExecuteCmd = new RelayCommand<object>(OnExecute, CanExecute);
			this.CancelCmd = new RelayCommand<object>(OnCancel, CanCancel);

			this.SelectDesignSurfaceCmd = new RelayCommand<object>(OnSelectDesignSurface, CanSelectDesignSurface);
			this.SelectExistingSurfaceCmd = new RelayCommand<object>(OnSelectExistingSurface, CanSelectExistingSurface);

			this.SelectAlignmentCmd = new RelayCommand<object>(OnSelectAlignment, CanSelectAlignment);
			this.SelectAnnotationAngleCmd = new RelayCommand<object>(OnSelectAnnotationAngle, CanSelectAnnotationAngle);

			this.HelpCmd = new RelayCommand<object>(OnHelp, CanHelp);
		}

		/// <summary>
		/// Both surfaces must be chosen, or a message is shown and the dialog stays open. Settings
		/// are written only after AppLogic returns, so an exception thrown from it leaves the file
		/// as it was and the dialog open.
		/// </summary>
		private void OnExecute(object a)
		{
			if (Settings.DesignSurface == null)
			{
				_dlgSrv.ShowMsg(MsgWrnMissingDesignSurfaceName, MsgWrnDesignSurfaceNameNotSpecified);
				return;
			}

			if (Settings.ExistingSurface == null)
			{
				_dlgSrv.ShowMsg(MsgWrnMissingExistingSurfaceName, MsgWrnExistingSurfaceNameNotSpecified);
				return;
			}

			AppLogic();
			WriteSettings(Settings);

			DialogResult = Wf.DialogResult.OK;
			Window.Close();
			return;
		}

		/// <summary>
		/// Mirrors the checks in OnExecute, reporting false until both surfaces are set.
		/// </summary>
		private bool CanExecute(object a)
		{
			var r = true;

			if (Settings.DesignSurface == null || Settings.ExistingSurface == null)
				r = false;

			return r;
		}

		/// <summary>
		/// Runs in one transaction from the C3D service and commits it only if it started it, so a
		/// transaction already open around this call is left for its owner to commit.
		/// </summary>
		private void AppLogic()
		{
			string designSurfaceName = Settings.DesignSurface.Name;
			string existingSurfaceName = Settings.ExistingSurface.Name;

			using (AcDb.Transaction tr = _c3dSrv.StartTransaction(out bool isNewTransaction, false))
			{
				// Both surfaces are cast to TinSurface; the lists and the pickers offer no other type.
				AuCiDb.TinSurface designSurface = (AuCiDb.TinSurface)_c3dSrv.OpenSurface(designSurfaceName, AcDb.OpenMode.ForWrite);
				AuCiDb.TinSurface existingSurface = (AuCiDb.TinSurface)_c3dSrv.OpenSurface(existingSurfaceName, AcDb.OpenMode.ForWrite);

				string angleText;
				// A zero angle becomes the text "0.00" and any other its default string form;
				// StringToAngle then turns either into the radian value that block rotation takes.
				if (Settings.SelectedAnnotationAngle != 0d)
				{
					angleText = Settings.SelectedAnnotationAngle.ToString();
				}
				else
				{
					angleText = "0.00";
				}
				double annotationAngle = Aut.Converter.StringToAngle(angleText);

				string layerName = Settings.PointsAnnotationLayer;
				// With the prefix option on, a design surface named DTM and a layer setting PTS
				// give the layer DTM_PTS. CreateLayer leaves an existing layer of that name as it
				// is.
				if (Settings.IsUseTopSurfaceNameAsLayersPrefix)
				{
					layerName = designSurface.Name + "_" + layerName;
				}
				CreateLayer(layerName, 7, false);

				// Only block references (INSERT) on the target layer are erased, so other objects
				// there survive. The window is hidden during the selection and shown again
				// afterwards.
				if (Settings.IsErasePreviousReportObjects)
				{
					Window.Hide();
					EraseByLayer(layerName, "INSERT");
					Window.Show();
				}

				List<GridNode> nodes = new();
				foreach (AuCiDb.TinSurfaceVertex vertex in designSurface.Vertices)
				{
					// -999 marks a vertex with no usable existing elevation: when
					// FindElevationAtXY throws, for example outside the existing surface, the
					// catch keeps the marker. Such vertices, and any whose existing elevation is
					// at or below -999, get no node.
					double existingElevation = -999d;
					try
					{
						existingElevation = existingSurface.FindElevationAtXY(vertex.Location.X, vertex.Location.Y);
					}
					catch (System.Exception)
					{
						existingElevation = -999d;
					}

					if (existingElevation > -999d)
					{
						GridNode node = default;
						node.dx = vertex.Location.X;
						node.dy = vertex.Location.Y;
						node.dTopz = vertex.Location.Z;
						node.dBotZ = existingElevation;
						node.dDiff = vertex.Location.Z - existingElevation;
						nodes.Add(node);
					}
				}

				// The block definition is built on the first run in a drawing; later runs get the
				// existing definition's id.
				AcDb.ObjectId blockId = CreateBlock();

				if (nodes.Count > 0)
				{
					AcDb.BlockTable bt = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), AcDb.OpenMode.ForWrite, false) as AcDb.BlockTable;
					using (AcDb.BlockTableRecord space = _c3dSrv.GetBlockTableRec(tr, bt, AcDb.OpenMode.ForWrite))
					{
						for (int i = 0; i < nodes.Count; i++)
						{
							// Each block is placed at the vertex's plan position with zero Z,
							// turned by the annotation angle and scaled on every axis by the Civil
							// drawing scale.
							AcGe.Point3d insertPoint = new(nodes[i].dx, nodes[i].dy, 0d);
							AcDb.BlockReference blockRef = new(insertPoint, blockId)
							{
								Rotation = annotationAngle,
								ScaleFactors = new AcGe.Scale3d(GScale(), GScale(), GScale()),
								Layer = layerName
							};
							space.AppendEntity(blockRef);
							tr.AddNewlyCreatedDBObject(blockRef, true);

							// Inserting a reference does not add its attributes, so each
							// AttributeDefinition in the definition is turned into an
							// AttributeReference placed with the reference's transform; other
							// entities such as the cross lines are skipped.
							AcDb.BlockTableRecord blockDef = blockRef.BlockTableRecord.GetObject(AcDb.OpenMode.ForRead) as AcDb.BlockTableRecord;
							foreach (AcDb.ObjectId entId in blockDef)
							{
								if (entId.GetObject(AcDb.OpenMode.ForRead) is not AcDb.AttributeDefinition attDef)
									continue;

								AcDb.AttributeReference attRef = new();
								attRef.SetAttributeFromBlock(attDef, blockRef.BlockTransform);
								attRef.Position = attDef.Position.TransformBy(blockRef.BlockTransform);

								switch (attRef.Tag)
								{
									// NR gets the zero-based index of the node, so numbering
									// follows the order of the surface vertices that had an
									// existing elevation.
									case "NR":
										attRef.TextString = i.ToString();
										break;
									case "TOPZ":
										attRef.TextString = nodes[i].dTopz.ToString("0.00");
										if (Settings.IsBracketsDesign)
											attRef.TextString = "(" + attRef.TextString + ")";
										break;
									case "BOTZ":
										attRef.TextString = nodes[i].dBotZ.ToString("0.00");
										if (Settings.IsBracketsExisting)
											attRef.TextString = "(" + attRef.TextString + ")";
										break;
									case "DIFF":
										// Both elevations are rounded to two decimals before
										// subtracting, so the three labels agree: top 10.126 and
										// bottom 9.994 show as 10.13 and 9.99 and the difference
										// as 0.14, where the raw difference 0.132 would show as
										// 0.13. Formatting and parsing both use the current
										// culture.
										double topZ = Convert.ToDouble(nodes[i].dTopz.ToString("0.00"));
										double botZ = Convert.ToDouble(nodes[i].dBotZ.ToString("0.00"));
										double diff = topZ - botZ;
										attRef.TextString = diff.ToString("0.00");
										if (Settings.IsBracketsDifference)
											attRef.TextString = "(" + attRef.TextString + ")";
										break;
								}

								blockRef.AttributeCollection.AppendAttribute(attRef);
								tr.AddNewlyCreatedDBObject(attRef, true);
							}
						}
					}
				}

				if (isNewTransaction)
				{
					tr.Commit();
				}
			}
		}

		private void OnCancel(object a)
		{
			DialogResult = Wf.DialogResult.Cancel;
			Window.Close();
		}

		private bool CanCancel(object a)
		{
			return true;
		}

		/// <summary>
		/// Closes the dialog so the user can pick in the drawing, then reopens it with this same
		/// view model whether or not the pick worked. A pick that is no TIN surface changes
		/// nothing; exceptions, such as one from a cancelled pick, are logged.
		/// </summary>
		private void OnSelectDesignSurface(object a)
		{
			Window.Close();
			try
			{
				AcDb.ObjectId sid = AcAp.DocumentManager.MdiActiveDocument.Editor.GetEntity("\nSelect design surface: ").ObjectId;
				using (AcDb.Transaction tr = AcAp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					AuCiDb.Surface surface = tr.GetObject(sid, AcDb.OpenMode.ForRead) as AuCiDb.TinSurface;
					if (surface != null)
					{
						Settings.DesignSurface = new SurfacePointsAnnotationM(surface.Name);
					}
				}
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(t_ctrEdit_tb_DesignSurfaceName_Error_Message, ex.Message) + Log.LogSrvErrSuffix);
			}
			_plSrv.ShowSurfacePointsAnnotation(this);
		}

		private bool CanSelectDesignSurface(object a)
		{
			return true;
		}

		private void OnSelectExistingSurface(object a)
		{
			Window.Close();
			try
			{
				// Any failure, including a cancelled pick, is swallowed without logging. A pick
				// that is no TIN surface leaves the setting unchanged.
				AcDb.ObjectId sid = AcAp.DocumentManager.MdiActiveDocument.Editor.GetEntity("\nSelect design surface: ").ObjectId;
				using (AcDb.Transaction tr = AcAp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					AuCiDb.Surface surface = tr.GetObject(sid, AcDb.OpenMode.ForRead) as AuCiDb.TinSurface;
					if (surface != null)
					{
						Settings.ExistingSurface = new SurfacePointsAnnotationM(surface.Name);
					}
				}
			}
			catch (System.Exception)
			{
			}
			_plSrv.ShowSurfacePointsAnnotation(this);
		}

		private bool CanSelectExistingSurface(object a)
		{
			return true;
		}

		/// <summary>
		/// Same close, pick and reopen pattern as the surface pickers; only an Alignment is stored,
		/// by name.
		/// </summary>
		private void OnSelectAlignment(object a)
		{
			Window.Close();
			try
			{
				AcDb.ObjectId sid = AcAp.DocumentManager.MdiActiveDocument.Editor.GetEntity("\nSelect Alignment").ObjectId;

				using (AcDb.Transaction tr = _c3dSrv.StartTransaction(out _, false))
				{
					if (tr.GetObject(sid, AcDb.OpenMode.ForRead) is AuCiDb.Alignment al)
					{
						Settings.SelectedAlignment = new AlignmentM(al.Name);
					}
				}
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(ErrMsgSelectAlignment, ex.Message) + Log.LogSrvErrSuffix);
			}
			_plSrv.ShowSurfacePointsAnnotation(this);
		}
		private void OnSelectAnnotationAngle(object a)
		{
			try
			{
				// The picked angle (an item of the angle list, in degrees) becomes the annotation
				// angle; text that is no number is logged and leaves the angle as it was.
				Settings.SelectedAnnotationAngle = Convert.ToDouble(a ?? Settings.SelectedAnnotationAngle);
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(ErrMsgSelectingAnnotationAngle, ex.Message) + Log.LogSrvErrSuffix);
			}
		}

		private bool CanSelectAnnotationAngle(object a)
		{
			return true;
		}

		private bool CanSelectAlignment(object a)
		{
			return true;
		}

		/// <summary>
		/// Loads the help RTF through the IO service and shows it in a help window titled after
		/// this dialog; any error is logged and also shown as a warning.
		/// </summary>
		private void OnHelp(object a)
		{
			try
			{
				string sPath = _ioSrv.GetHelpCmdRtfFile("SurfacePointsAnnotationDialog.rtf");

				var vm = new HelpCmdVM(sPath);
				vm.Title = "Help - " + GetDialogTitle();
				_plSrv.ShowHelpCmd(vm);
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(ex.Message + Log.LogSrvErrSuffix);
				_dlgSrv.ShowWrn(GetDialogTitle() + " - Chyba", (ex.Message ?? ""));
			}
		}

		private bool CanHelp(object a)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// With version 2024.1.1 the caption becomes Title followed by " - 2024.1.1".
		/// </summary>
		public override string GetDialogTitle()
		{
			return $"{Title} - {Version}";
		}

		public void WriteSettings(SurfacePointsAnnotationSettingsM surfacePointsAnnotationM)
		{
			_ioSrv.Write(surfacePointsAnnotationM, pathSettingsFile);
		}


		/// <summary>
		/// With no settings file yet, defaults are built from the loaded collections and written at
		/// once, so the next opening reads them from disk. The defaults go to the backing field, so
		/// no change notification is raised for them.
		/// </summary>
		private void LoadDataFromSettingsFile()
		{
			if (new FileInfo(pathSettingsFile).Exists)
			{
				Settings = _ioSrv.Read<SurfacePointsAnnotationSettingsM>(pathSettingsFile);
			}
			else
			{
				_Settings = SurfacePointsAnnotationSettingsM.GetDefaults(_Collections);
				_ioSrv.Write(_Settings, pathSettingsFile);
			}
		}

		/// <summary>
		/// Formats a radian angle with the active drawing's angular units and precision; any
		/// failure gives an empty string.
		/// </summary>
		private string GetPentagonalProperAngle(double angle)
		{
			try
			{
				var result = Aut.Converter.AngleToString(angle,
																									 (Aut.AngularUnitFormat)(AcAp.DocumentManager.MdiActiveDocument.Database).Aunits,
																								 (AcAp.DocumentManager.MdiActiveDocument.Database).Auprec);
				return result;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Builds the annotative block definition named SD.ANNOT_NAME in its own transaction when
		/// it is missing: a cross of two lines and four attribute definitions in 0.2 high text,
		/// using the SD.TEXT_STYLE_NAME style or else the drawing's current one. When the block
		/// already exists its id is returned and the transaction is aborted, since nothing changed.
		/// On failure the error is logged and ObjectId.Null comes back.
		/// </summary>
		private AcDb.ObjectId CreateBlock()
		{
			double fThxtSize = 0.2;
			AcDb.ObjectId blkIdG = AcDb.ObjectId.Null;
			bool commit2abort = false;

			try
			{
				using (AcDb.Transaction tr = AcAp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					AcDb.BlockTable bt = tr.GetObject(AcAp.DocumentManager.MdiActiveDocument.Database.BlockTableId, AcDb.OpenMode.ForRead) as AcDb.BlockTable;
					if (!bt.Has(SD.ANNOT_NAME))
					{
						AcDb.ObjectId sId = _c3dSrv.TextStyleID(SD.TEXT_STYLE_NAME);
						if (sId == AcDb.ObjectId.Null)
						{
							sId = AcAp.DocumentManager.MdiActiveDocument.Database.Textstyle;
						}
						AcDb.BlockTableRecord pspace = new()
						{
							Name = SD.ANNOT_NAME,
							Origin = new AcGe.Point3d(0, 0, 0),
							Units = AcDb.UnitsValue.Undefined,
							Annotative = AcDb.AnnotativeStates.True
						};
						// The block table is opened for read and upgraded only for the add, then
						// downgraded again.
						bt.UpgradeOpen();
						bt.Add(pspace);

						bt.DowngradeOpen();
						#region Layers
						CreateLayer("annotation", 7);
						AcDb.Line odLine1 = new
						(new AcGe.Point3d(-0.5, 0.0, 0.0), new AcGe.Point3d(0.5, 0.0, 0.0))
						{
							ColorIndex = 256,
							Layer = "annotation"
						};
						AcDb.Line odLine2 = new
						(new AcGe.Point3d(0.0, 0.3, 0.0), new AcGe.Point3d(0.0, -0.3, 0.0))
						{
							Layer = "annotation"
						};

						odLine1.ColorIndex = 256;
						odLine2.ColorIndex = 256;

						pspace.AppendEntity(odLine1);
						pspace.AppendEntity(odLine2);

						tr.AddNewlyCreatedDBObject(odLine1, true);
						tr.AddNewlyCreatedDBObject(odLine2, true);
						#endregion

						#region AttributeDefinitions
						CreateLayer("val_topz", 6);

						// The four tags sit around the cross: NR upper left, TOPZ upper right,
						// BOTZ lower right and DIFF lower left, each aligned on its corner point
						// so the text grows away from the centre.
						AcDb.AttributeDefinition odRv
						= new(new AcGe.Point3d(-0.15, 0.15, 0.0), "", "NR", "+1.50", sId)
						{
							Layer = "val_topz"
						};
						odRv.Height = fThxtSize;
						odRv.VerticalMode = AcDb.TextVerticalMode.TextBottom;
						odRv.HorizontalMode = AcDb.TextHorizontalMode.TextRight;
						odRv.AlignmentPoint = new AcGe.Point3d(-0.15, 0.15, 0.0);
						pspace.AppendEntity(odRv);
						tr.AddNewlyCreatedDBObject(odRv, true);

						CreateLayer("val_botz", 1);

						AcDb.AttributeDefinition odDel
						= new(new AcGe.Point3d(0.15, 0.15, 0.0), "", "TOPZ", "+1.25", sId)
						{
							Layer = "val_botz"
						};
						odDel.Height = fThxtSize;
						odDel.VerticalMode = AcDb.TextVerticalMode.TextBottom;
						odDel.HorizontalMode = AcDb.TextHorizontalMode.TextLeft;
						odDel.AlignmentPoint = new AcGe.Point3d(0.15, 0.15, 0.0);
						pspace.AppendEntity(odDel);
						tr.AddNewlyCreatedDBObject(odDel, true);

						CreateLayer("val_diff", 3);
						AcDb.AttributeDefinition odDif1
						= new(new AcGe.Point3d(0.15, -0.15, 0.0), "", "BOTZ", "0.25", sId)
						{
							Layer = "val_diff"
						};
						odDif1.Height = fThxtSize;
						odDif1.VerticalMode = AcDb.TextVerticalMode.TextTop;
						odDif1.HorizontalMode = AcDb.TextHorizontalMode.TextLeft;
						odDif1.AlignmentPoint = new AcGe.Point3d(0.15, -0.15, 0.0);
						pspace.AppendEntity(odDif1);
						tr.AddNewlyCreatedDBObject(odDif1, true);

						CreateLayer("val_nr", 7);

						AcDb.AttributeDefinition odNr
						= new(new AcGe.Point3d(-0.15, -0.15, 0.0), "", "DIFF", "1", sId)
						{
							Layer = "val_nr"
						};
						odNr.Height = fThxtSize;
						odNr.VerticalMode = AcDb.TextVerticalMode.TextTop;
						odNr.HorizontalMode = AcDb.TextHorizontalMode.TextRight;
						odNr.AlignmentPoint = new AcGe.Point3d(-0.15, -0.15, 0.0);
						pspace.AppendEntity(odNr);
						tr.AddNewlyCreatedDBObject(odNr, true);
						#endregion

						// The record is registered with the transaction after its entities were
						// appended; its id is then taken as the result.
						tr.AddNewlyCreatedDBObject(pspace, true);
						blkIdG = pspace.Id;
						commit2abort = false;
					}
					else
					{
						blkIdG = bt[SD.ANNOT_NAME];
						commit2abort = true;
					}

					if (commit2abort)
					{
						tr.Abort();
					}
					else
					{
						tr.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(MsgErrBlockCreating + " : {0}", ex.Message) + Log.LogSrvErrSuffix);
			}
			return blkIdG;
		}

		/// <summary>
		/// Selects every entity of the given DXF type (any type by default) on the given layer in
		/// the drawing and erases it. A selection without OK status, such as an empty one, ends the
		/// method with nothing erased; errors are logged, not thrown.
		/// </summary>
		public void EraseByLayer(string layername, string cEntType = "*")
		{
			AcEd.PromptSelectionResult res;
			try
			{
				AcEd.SelectionFilter filter = new(
						 new Autodesk.AutoCAD.DatabaseServices.TypedValue[] {
								 new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, cEntType),
								 new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.LayerName, layername)
						 });

				res = AcAp.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);
				if (res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
					return;
				AcDb.ObjectId[] Ids = res.Value.GetObjectIds();
				// Called inside AppLogic's transaction: that one is used and left open for it.
				AcDb.Transaction tr = _c3dSrv.StartTransaction(out bool isNewTransaction, false);
				// A using on null does nothing, so the transaction is disposed only when this
				// method started it.
				using (isNewTransaction ? tr : null)
				{
					foreach (AcDb.ObjectId id in Ids)
					{
						if (tr.GetObject(id, AcDb.OpenMode.ForWrite, true) is Autodesk.AutoCAD.DatabaseServices.Entity ent)
							ent.Erase(true);
					}

					if (isNewTransaction)
						tr.Commit();
				}
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(MsgErrEraseByLayer + " : {0}", ex.Message) + Log.LogSrvErrSuffix);
			}
		}

		/// <summary>
		/// Returns the Civil drawing scale, which AppLogic uses as the block reference scale on all
		/// three axes.
		/// </summary>
		public static double GScale()
		{
			double vScale = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;

			return vScale;
		}

		/// <summary>
		/// Adds the layer only when missing, with the given ACI color and frozen state; an existing
		/// layer keeps its color and state. Returns the name on success and an empty string after a
		/// logged failure.
		/// </summary>
		private string CreateLayer(string layerName, int colorIndex = 7, bool isFrozen = false)
		{
			try
			{
				// A caller's transaction (AppLogic's, CreateBlock's) is used and left open for it.
				AcDb.Transaction tr = _c3dSrv.StartTransaction(out bool isNewTransaction, false);
				using (isNewTransaction ? tr : null)
				{
					AcDb.LayerTable lt = tr.GetObject(AcAp.DocumentManager.MdiActiveDocument.Database.LayerTableId, AcDb.OpenMode.ForRead) as AcDb.LayerTable;


					string sLayerName = layerName;


					if (!lt.Has(sLayerName))
					{
						// The record starts with color 1 and gets the requested color only after
						// it has been added to the table.
						AcDb.LayerTableRecord ltr = new AcDb.LayerTableRecord
						{
							Color = Cm.Color.FromColorIndex(Cm.ColorMethod.ByAci, (short)1)
						};
						ltr.Name = sLayerName;
						lt.UpgradeOpen();
						lt.Add(ltr);
						tr.AddNewlyCreatedDBObject(ltr, true);

						ltr.Color = Cm.Color.FromColorIndex(Cm.ColorMethod.ByAci, (short)colorIndex);
						ltr.IsFrozen = isFrozen;
					}

					if (isNewTransaction)
					{
						tr.Commit();
					}
				}

				return layerName;
			}
			catch (System.Exception ex)
			{
				_logSrv.Err(string.Format(MsgErrLayerCreating + " : {0}", ex.Message) + Log.LogSrvErrSuffix);
				return string.Empty;
			}

		}
	}
}
