/*
 * Builds a selectable tree of crossings between Civil 3D alignments and then marks each picked
 * crossing with an attributed block in profile views. FindIntersectionPoints fills the shared
 * settings tree with alignment, crossing-alignment, crossing-point and profile nodes.
 * SetJunctionsData later walks only the checked nodes inside one transaction. For each picked
 * profile it erases blocks left by an earlier run with the same key. It then finds the profile
 * elevation at the crossing and inserts one block per matching profile view of the main alignment.
 * The block definition and its text style are created on first use and reused afterwards.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.Junctions;
using SyroVel.Services;
using System;
using System.Collections.Generic;

namespace SyroVel.C3DData.BL
{
    /// <summary>
    /// Instances are tied to the active document: the constructor reads its drawing scale, and the
    /// block, erase and text-style methods use the active document's database and editor rather
    /// than one passed in.
    /// </summary>
    public class JunctionsBL
    {
        #region Private Members

        /// <summary>
        /// Prefix for the message of any exception raised while SetJunctionsData runs; that is the
        /// only place it is used.
        /// </summary>
        private const string ERASE_ERROR_MESSAGE = "Failed to erease by layer: ";

        /// <summary>
        /// Tree of junction nodes shared by both phases: FindIntersectionPoints appends to
        /// JunctionsColl and returns this same object, and SetJunctions later reads the IsChecked
        /// flags the caller has set on it.
        /// </summary>
        private JunctionsSettingsM _settings;

        /// <summary>
        /// Resolved through App.GetService when the instance is created, before the constructor
        /// body runs.
        /// </summary>
        private readonly IC3DDataAccess _c3dDataAccess = App.GetService<IC3DDataAccess>();

        private double _drawingScale;

        protected readonly ILogService _logSrv = App.GetService<ILogService>();

        #endregion Private Members

        #region Constructor
        /// <summary>
        /// The settings object is kept by reference, so nodes added here are visible to whoever
        /// passed it in. An active Civil 3D document is required because the drawing scale is read
        /// from CivilApplication.ActiveDocument.
        /// </summary>
        public JunctionsBL(JunctionsSettingsM settings)
        {
            _settings = settings;
            _drawingScale = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
        }

        /// <summary>
        /// Runs the whole placement pass inside one transaction. The block table and current-space
        /// record are opened for write before SetJunctions walks the tree. Any exception is caught
        /// and rethrown as a plain Exception whose message is the prefix plus the inner message.
        /// </summary>
        public void SetJunctionsData()
        {
            try
            {
                // Commit is called here only when StartTransaction reports true through its out
                // flag; otherwise this method ends the using block without committing.
                using (Transaction transaction = _c3dDataAccess.StartTransaction(out bool _createdDoc, false))
                {
                    BlockTable bt = (BlockTable)transaction.GetObject(_c3dDataAccess.GetActiveDocBlockTableId(), OpenMode.ForWrite);
                    using (BlockTableRecord btrDest = _c3dDataAccess.GetBlockTableRec(transaction, bt, OpenMode.ForWrite))
                    {
                        SetJunctions(transaction);
                    }
                    if (_createdDoc)
                        transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the text of the caught one; its type and
                // inner exception are not kept.
                throw new Exception(ERASE_ERROR_MESSAGE + ex.Message);
            }
        }

        #endregion Constructor

        #region private methods
        /// <summary>
        ///  "Main Corridor Alignment
        ///      Supra Widening Alignment
        ///          Intersection Points
        ///              Profile Supra"
        /// </summary>
        /// <param name="transaction"></param>
        private void SetJunctions(Transaction transaction)
        {
            // Only checked top-level nodes with a non-null Id are processed. Their Id is read with
            // "as", so an object that is not an Alignment arrives downstream as null.
            foreach (var junction in _settings.JunctionsColl)
            {
                if (junction.IsChecked)
                {
                    Alignment mainAlignment = null;
                    if (!junction.Id.IsNull)
                    {
                        mainAlignment = transaction.GetObject(junction.Id, OpenMode.ForRead) as Alignment;
                        ProcessSujunctions(transaction, junction, mainAlignment);
                    }
                }
            }
        }


        /// <summary>
        /// process junctions
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="junction"></param>
        /// <param name="mainAlignment"></param>
        private void ProcessSujunctions(Transaction transaction,
                                       JunctionM junction,
                                       Alignment mainAlignment)
        {
            // Each checked child names the second alignment of a crossing. The profile views of
            // both alignments are collected again for every such child before its crossing points
            // are handled.
            foreach (var subJunction in junction.SubItems)
            {
                if (subJunction.IsChecked)
                {
                    Alignment sujunctionAlignment = null;
                    List<ProfileView> mainAlignmentProfileViews = null, sujunctionAlignmentProfileViews = null;
                    if (!subJunction.Id.IsNull)
                    {
                        sujunctionAlignment = transaction.GetObject(subJunction.Id, OpenMode.ForRead) as Alignment;
                        // GetAllProfileViews opens every view ForWrite in the caller's current
                        // transaction context.
                        mainAlignmentProfileViews = GetAllProfileViews(mainAlignment);
                        sujunctionAlignmentProfileViews = GetAllProfileViews(sujunctionAlignment);
                        ProcessSubjunctionsIntersectionPoints(transaction,
                                                              mainAlignment,
                                                              subJunction,
                                                              sujunctionAlignment,
                                                              mainAlignmentProfileViews,
                                                              sujunctionAlignmentProfileViews);
                    }



                }


            }
        }

        /// <summary>
        /// processes the intersection points
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="mainAlignment"></param>
        /// <param name="subJunction"></param>
        /// <param name="sujunctionAlignment"></param>
        /// <param name="mainAlignmentProfileViews"></param>
        /// <param name="sujunctionAlignmentProfileViews"></param>
        private void ProcessSubjunctionsIntersectionPoints(Transaction transaction,
                                                            Alignment mainAlignment,
                                                            JunctionM subJunction,
                                                            Alignment sujunctionAlignment,
                                                            List<ProfileView> mainAlignmentProfileViews,
                                                            List<ProfileView> sujunctionAlignmentProfileViews)
        {
            // One key list is shared by all crossing points of this alignment pair. As a result,
            // old blocks for a given main/sub/profile key are erased only on the first crossing
            // point. Without it, a second crossing of the same pair would erase the block just
            // placed for the first.
            List<string> listNames = new List<string>();
            //now with the final intersection do the process
            foreach (var finalIntersectionPointObj in subJunction.SubItems)
            {
                // A node qualifies only if it is checked and its attached value is exactly a boxed
                // Point3d, which is what CreateIntersectionPoints stores.
                if (finalIntersectionPointObj.IsChecked
                    && finalIntersectionPointObj.EntityAttached != null
                    && finalIntersectionPointObj.EntityAttached.GetType() == typeof(Point3d))
                {
                    Point3d finalIntersectionPoint = (Point3d)finalIntersectionPointObj.EntityAttached;
                    ProcessIntersectionPoint(transaction, mainAlignment, sujunctionAlignment, mainAlignmentProfileViews, sujunctionAlignmentProfileViews, listNames, finalIntersectionPointObj, finalIntersectionPoint);
                }
            }
        }
        /// <summary>
        /// process interesction points 
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="mainAlignment"></param>
        /// <param name="sujunctionAlignment"></param>
        /// <param name="mainAlignmentProfileViews"></param>
        /// <param name="sujunctionAlignmentProfileViews"></param>
        /// <param name="listNames"></param>
        /// <param name="finalIntersectionPointObj"></param>
        /// <param name="finalIntersectionPoint"></param>
        /// <exception cref="Exception"></exception>
        private void ProcessIntersectionPoint(Transaction transaction,
                                              Alignment mainAlignment,
                                              Alignment sujunctionAlignment,
                                              List<ProfileView> mainAlignmentProfileViews,
                                              List<ProfileView> sujunctionAlignmentProfileViews,
                                              List<string> listNames,
                                              JunctionM finalIntersectionPointObj,
                                              Point3d finalIntersectionPoint)
        {
            // Collects failures from every profile under this crossing so they are reported once,
            // in the finally block.
            string mensajeFinal = string.Empty;
            try
            {
                foreach (var profileJunctionObj in finalIntersectionPointObj.SubItems)
                {
                    if (profileJunctionObj.IsChecked)
                    {
                        Profile profileJunction = null;
                        if (!profileJunctionObj.Id.IsNull)
                        {
                            profileJunction = transaction.GetObject(profileJunctionObj.Id, OpenMode.ForRead) as Profile;

                            // Keys are built in both name orders. For main "A", sub "B" and
                            // profile "P" they are "A_B_P" and "B_A_P", so erasing also finds
                            // blocks tagged while the same two alignments were processed in
                            // reversed roles.
                            string strKey = $"{mainAlignment.Name}_{sujunctionAlignment.Name}_{profileJunction.Name}";
                            string strKey2 = $"{sujunctionAlignment.Name}_{mainAlignment.Name}_{profileJunction.Name}";

                            //build the xData
                            ResultBuffer xData = _c3dDataAccess.CreateXData(SD.APP_NAME_UPPER_CASE, strKey);
                            _ = _c3dDataAccess.CreateXData(SD.APP_NAME_UPPER_CASE, strKey2);

                            //save every item created to later locate it and delete 
                            if (!listNames.Contains(strKey))
                            {
                                // ErEraseByTag matches the key against xdata stored under the
                                // given registered application name. Each key is therefore tried
                                // under both names before the pair is recorded in listNames.
                                ErEraseByTag(strKey, SD.FIELD_DIM_NAME_UPPER);
                                ErEraseByTag(strKey2, SD.FIELD_DIM_NAME_UPPER);
                                ErEraseByTag(strKey, SD.APP_NAME_UPPER_CASE);
                                ErEraseByTag(strKey2, SD.APP_NAME_UPPER_CASE);
                                listNames.Add(strKey);
                                listNames.Add(strKey2);
                            }

                            //now use the function to get the station offset 
                            string mensaje = string.Empty;
                            try
                            {
                                // A fresh mensaje is passed per profile. CreateBlockOnProfile
                                // appends to it only when no elevation was found.
                                CreateBlockOnProfile(transaction, mainAlignment, sujunctionAlignment, finalIntersectionPoint, profileJunction, profileJunctionObj.C3DEntityType, mainAlignmentProfileViews, sujunctionAlignmentProfileViews, xData, ref mensaje);
                            }
                            catch (Exception ex)
                            {
                                // The first failure's text is kept, and each failing profile's
                                // title is appended. For example, two failures with error "E" on
                                // profiles "P1" and "P2" give "E P1 P2".
                                if (mensajeFinal == string.Empty) mensajeFinal = ex.Message;
                                mensajeFinal += " " + profileJunctionObj.Title;
                            }
                            // A missing elevation is not an exception; it is written to the
                            // command line instead of the message box.
                            if (!string.IsNullOrEmpty(mensaje))
                                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + mensaje);
                        }

                    }
                }
            }
            finally
            {
                // The warning box is shown once after all profiles, and also if an exception
                // escapes the loop, since it sits in finally.
                if (mensajeFinal != string.Empty)
                    _ = System.Windows.Forms.MessageBox.Show(mensajeFinal, "Informacion", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Processes every profile, finds the station and elevation then creates a block to store the data
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="mainAlignment"></param>
        /// <param name="sujunctionAlignment"></param>
        /// <param name="finalIntersectionPoint"></param>
        /// <param name="profileJunction"></param>
        /// <param name="mainAlignmentProfileViews"></param>
        /// <param name="sujunctionAlignmentProfileViews"></param>
        /// <param name="xData"></param>
        /// <param name="mensaje"></param>
        private void CreateBlockOnProfile(Transaction transaction,
                                             Alignment mainAlignment,
                                             Alignment sujunctionAlignment,
                                             Point3d finalIntersectionPoint,
                                             Profile profileJunction,
                                             C3DEntityType c3DEntityType,
                                             List<ProfileView> mainAlignmentProfileViews,
                                             List<ProfileView> sujunctionAlignmentProfileViews,
                                             ResultBuffer xData,
                                             ref string mensaje)
        {
            //get station offsets
            double stationMainAlignment = 0, offsetMainAlignment = 0,
                    stationSujunctionAlignment = 0, offsetSujunctionAlignment = 0;

            // StationOffset projects the crossing point onto the main alignment and returns its
            // station and offset through the ref arguments.
            mainAlignment.StationOffset(finalIntersectionPoint.X,
                                        finalIntersectionPoint.Y,
                                        ref stationMainAlignment,
                                        ref offsetMainAlignment);

            // From ProcessSujunctions this list is never null, because GetAllProfileViews always
            // returns a new list. Otherwise the sub-alignment station would stay 0.
            if (sujunctionAlignmentProfileViews != null)
                sujunctionAlignment.StationOffset(finalIntersectionPoint.X,
                                                    finalIntersectionPoint.Y,
                                                    ref stationSujunctionAlignment,
                                                    ref offsetSujunctionAlignment);
            // Math.PI is the "not found" marker. Any elevation the profile returns that is not
            // exactly PI counts as found at the test below.
            double elevation = Math.PI;

            //check stations 
            bool evaluaEnMainAlignmentStation = false,
                    evaluarEnSubjunctionAlignmentStation = false;

            // A station counts only if it lies inside the profile's station range, ends included.
            // For example, a profile running 100–900 accepts 100 and 900 but not 950.
            if (stationMainAlignment >= profileJunction.StartingStation
                && stationMainAlignment <= profileJunction.EndingStation)
                evaluaEnMainAlignmentStation = true;

            if (stationSujunctionAlignment >= profileJunction.StartingStation
                && stationSujunctionAlignment <= profileJunction.EndingStation)
                evaluarEnSubjunctionAlignmentStation = true;
            try
            {
                // This result is not kept. Elevation comes only from the sub-alignment station
                // below, and any error here is swallowed.
                if (evaluaEnMainAlignmentStation) _ = profileJunction.ElevationAt(stationMainAlignment);
            }
            catch { }
            try
            {
                // The profile comes from the sub-alignment's profiles, as listed by CreateProfile,
                // so it is evaluated at the sub-alignment's station. A thrown error leaves the PI
                // marker in place.
                if (evaluarEnSubjunctionAlignmentStation) elevation = profileJunction.ElevationAt(stationSujunctionAlignment);
            }
            catch { }

            // One block is created for each profile view of the main alignment.
            if (elevation != Math.PI)
            {
                foreach (ProfileView profileView in mainAlignmentProfileViews)
                {
                    double xPoint = 0, yPoint = 0;
                    string origen = string.Empty, stationOffset = string.Empty, elev = string.Empty;

                    // Only ProfileMaster nodes get a position and texts. For any other type the
                    // view is not skipped, and the block goes to (0,0,0) with empty attribute
                    // values.
                    if (c3DEntityType == C3DEntityType.ProfileMaster)
                    {
                        // Views whose station range does not contain the main-alignment station
                        // are skipped. For example, a view covering 0–500 is skipped for station
                        // 620.
                        if (stationMainAlignment < profileView.StationStart
                            || stationMainAlignment > profileView.StationEnd) continue;
                        // Converts the main-alignment station and the found elevation into drawing
                        // X/Y inside this view's grid.
                        profileView.FindXYAtStationAndElevation(stationMainAlignment,
                                                               elevation,
                                                               ref xPoint,
                                                               ref yPoint);
                        // The first attribute shows the other alignment's name. Station and
                        // elevation use default double formatting, with no rounding.
                        origen = sujunctionAlignment.Name ?? "";
                        stationOffset = $"{stationMainAlignment}";
                        elev = $"{elevation}";
                    }


                    Point3d finalIntersectionOnProfileView = new Point3d(xPoint, yPoint, 0);

                    // Every block from this call receives the same xdata buffer, keyed by strKey
                    // only.
                    CreateBlock(xData,
                                transaction,
                                SD.LAYER_NAME,
                                finalIntersectionOnProfileView,
                                origen,
                                stationOffset,
                                elev);
                }
            }
            else
            {
                // Texts are appended without a separator, but the caller passes an empty string
                // for each profile.
                mensaje += $"Main: {mainAlignment.Name}, Sujuntion: {sujunctionAlignment.Name} prfl:{profileJunction.Name}";
            }
        }



        /// <summary>
        /// insert the block
        /// </summary>
        /// <param name="xdata"></param>
        /// <param name="trans"></param>
        /// <param name="layerName"></param>
        /// <param name="blockInsertPoint"></param>
        /// <param name="align1Name"></param>
        /// <param name="estac"></param>
        /// <param name="elev"></param>
        private void CreateBlock(ResultBuffer xdata,
                                 Transaction trans,
                                 string layerName,
                                 Point3d blockInsertPoint,
                                 string align1Name,
                                 string estac,
                                 string elev)
        {
            // Inserts one reference to the junction block definition into the current space. It
            // scales the reference by the drawing scale, places it on the layer, attaches the
            // xdata and fills its three attributes.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            doc.TransactionManager.EnableGraphicsFlush(true);
            _ = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);

            // ValidateSymbolName throws if the block name is not a legal symbol name, so a bad
            // name stops here before any object is created.
            SymbolUtilityServices.ValidateSymbolName(SD.BLOCK_NAME, false);
            ObjectId btrId = ObjectId.Null;
            //check if block exists, if yes use it

            btrId = AddIntersectionGradeBreakBlock(trans, SD.BLOCK_NAME, SD.LAYER_NAME, 1, SD.LAYER_WORK, 5);

            if (btrId == ObjectId.Null)
            {
                throw new Exception("No se encontro, ni puede crear MT_JunctionSymb");
            }

            //check and create current space
            BlockTable bt = trans.GetObject(_c3dDataAccess.GetActiveDocBlockTableId(), OpenMode.ForRead, false) as BlockTable;
            using (BlockTableRecord btrDest = _c3dDataAccess.GetBlockTableRec(trans, bt, OpenMode.ForWrite))
            {
                //make the block
                BlockReference br = new BlockReference(blockInsertPoint, btrId);
                // Uniform scale equal to the drawing scale. For example, a scale of 1000 makes the
                // 40-unit-tall symbol 40000 units tall.
                double scl = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
                br.ScaleFactors = new Scale3d(scl, scl, scl);
                br.Layer = SD.LAYER_NAME;
                br.XData = xdata;
                //push the block to the current space
                _ = btrDest.AppendEntity(br);
                // The reference is appended and registered with the transaction before its
                // attributes are created, because attribute references are appended to a reference
                // that is already in the database.
                trans.AddNewlyCreatedDBObject(br, true);

                //add atts
                List<string> tags = new List<string>{ SD.ARG1,SD.ARG2,SD.ARG3,};
                List<string> atts = new List<string>{align1Name, estac, elev
                                                   };

                UpdateBlockRefAtts(db, trans, br, tags, atts);
                // Marking graphics as modified and queueing a flush lets the new block show
                // without waiting for the outer commit.
                br.RecordGraphicsModified(true);
                trans.TransactionManager.QueueForGraphicsFlush();
            }
        }

        /// <summary>
        /// function used to populate the attributes
        /// </summary>
        /// <param name="db"></param>
        /// <param name="trans"></param>
        /// <param name="br"></param>
        /// <param name="tags"></param>
        /// <param name="atts"></param>
        private void UpdateBlockRefAtts(Database db,
                                        Transaction trans,
                                        BlockReference br,
                                        List<string> tags,
                                        List<string> atts)
        {
            // Walks the block definition's entities and creates an attribute reference for every
            // AttributeDefinition. Tags not in the list keep the definition's default text.
            foreach (ObjectId arId in ((BlockTableRecord)trans.GetObject(br.BlockTableRecord, OpenMode.ForRead)))
            {
                using (Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)trans.GetObject(arId, OpenMode.ForRead))
                {
                    if (ent is AttributeDefinition)
                    {
                        AttributeDefinition acAtt = (AttributeDefinition)ent;
                        AttributeReference acAttRef = new AttributeReference();
                        // SetAttributeFromBlock with the reference's transform places each
                        // attribute according to the reference's insertion point and scale.
                        acAttRef.SetAttributeFromBlock(acAtt, br.BlockTransform);
                        _ = br.AttributeCollection.AppendAttribute(acAttRef);
                        trans.AddNewlyCreatedDBObject(acAttRef, true);
                        if (tags.Contains(acAtt.Tag))
                        {
                            // Finds the first index with this tag. If the list held a tag twice,
                            // only the first value would be used. Contains has already passed, so
                            // an index is always found.
                            int indexOf = -1;
                            for (int i = 0; i < tags.Count; i++)
                            {
                                if (tags[i] == acAtt.Tag)
                                {
                                    indexOf = i;
                                    break;
                                }
                            }
                            if (indexOf >= 0)
                            {
                                acAttRef.TextString = atts[indexOf];
                                // AdjustAlignment recomputes the text position from its alignment
                                // settings after the string changes.
                                acAttRef.AdjustAlignment(db);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// adds the intersection grade breaks
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="blockName"></param>
        /// <param name="blockLayer"></param>
        /// <param name="blockColor"></param>
        /// <param name="textLayer"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private ObjectId AddIntersectionGradeBreakBlock(Transaction trans,
                                                        string blockName = "MT_JunctionSymb",
                                                        string blockLayer = "0",
                                                        int blockColor = 1,
                                                        string textLayer = "MT_ROAD_JUNCTION",
                                                        double height = 5)
        {

            // Returns the existing definition's id when the name is present, unchanged even if the
            // other arguments differ. Otherwise it builds the symbol once and returns the new
            // record's id.
            ObjectId btrId = ObjectId.Null;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            SymbolUtilityServices.ValidateSymbolName(blockName, false);
            //check if block exists, if yes give back the id and don´t create again
            if (bt.Has(blockName))
            {
                btrId = bt[blockName];
            }
            else
            {
                //if block doesn´t exists, create it
                BlockTableRecord btr = new BlockTableRecord();
                // The record is named before it is added to the block table; the table here was
                // opened ForRead, so adding depends on it being writable in this transaction.
                btr.Name = blockName;
                _ = bt.Add(btr);
                // The origin, and so the insertion point of every reference, is the centre of the
                // radius-2 circle added below.
                btr.Origin = new Point3d(0, 0, 0);
                btr.Units = UnitsValue.Undefined;
                btr.BlockScaling = BlockScaling.Uniform;
                // Annotative blocks scale according to the current annotation scale of the
                // viewport showing them.
                btr.Annotative = AnnotativeStates.True;
                btr.Explodable = true;
                trans.AddNewlyCreatedDBObject(btr, true);

                //Add text style
                ObjectId textStyleId = AddTextStyle(textLayer, SD.SIMPLEX_FILE_NAME, 1.0);

                List<Line> lines = new List<Line>();

                // Two horizontal bars at y=40 and y=30, 20 units wide, are joined by four
                // diagonals meeting at (±5,35).
                lines.Add(new Line(new Point3d(-10, 40, 0), new Point3d(10, 40, 0)));
                lines.Add(new Line(new Point3d(-10, 30, 0), new Point3d(10, 30, 0)));

                lines.Add(new Line(new Point3d(-5, 35, 0), new Point3d(-10, 30, 0)));
                lines.Add(new Line(new Point3d(-5, 35, 0), new Point3d(-10, 40, 0)));
                lines.Add(new Line(new Point3d(5, 35, 0), new Point3d(10, 30, 0)));
                lines.Add(new Line(new Point3d(5, 35, 0), new Point3d(10, 40, 0)));

                // The vertical stem runs from the top bar down to y=2, the top of the circle.
                lines.Add(new Line(new Point3d(0, 40, 0), new Point3d(0, 2, 0)));

                foreach (var line in lines)
                {
                    line.ColorIndex = blockColor;
                    line.Layer = blockLayer;

                    _ = btr.AppendEntity(line);
                    trans.AddNewlyCreatedDBObject(line, true);
                }


                Circle cir = new Circle
                {
                    Center = new Point3d(0, 0, 0),
                    Radius = 2
                };
                cir.ColorIndex = blockColor;
                cir.Layer = blockLayer;

                //push and add the block
                _ = btr.AppendEntity(cir);
                trans.AddNewlyCreatedDBObject(cir, true);

                AttributeDefinition attributeDefinitionArg1 = new AttributeDefinition();
                // The three attributes stack upward from just above the top bar at y=41, each
                // height+1 above the last. With height 5 they sit at y=41, 47 and 53, so ARG1
                // (name) is on top and ARG3 (elevation) at the bottom.
                attributeDefinitionArg1.Position = new Point3d(0, 41, 0);
                attributeDefinitionArg1.Verifiable = true;
                attributeDefinitionArg1.Prompt = "Message:";
                attributeDefinitionArg1.Tag = SD.ARG3;
                attributeDefinitionArg1.TextString = "";
                attributeDefinitionArg1.TextStyleId = textStyleId;
                attributeDefinitionArg1.Layer = blockLayer; ;
                attributeDefinitionArg1.Height = height;
                attributeDefinitionArg1.ColorIndex = blockColor;
                attributeDefinitionArg1.VerticalMode = TextVerticalMode.TextBase;
                attributeDefinitionArg1.HorizontalMode = TextHorizontalMode.TextLeft;
                // With left and baseline alignment, the alignment point is set equal to the
                // position so the two cannot disagree.
                attributeDefinitionArg1.AlignmentPoint = new Point3d(0, 41, 0);
                // Locked attributes cannot be moved relative to the symbol in the drawing.
                attributeDefinitionArg1.LockPositionInBlock = true;

                _ = btr.AppendEntity(attributeDefinitionArg1);
                trans.AddNewlyCreatedDBObject(attributeDefinitionArg1, true);

                AttributeDefinition attributeDefinitionArg2 = new AttributeDefinition();
                attributeDefinitionArg2.Position = new Point3d(0, 41 + height + 1, 0);
                attributeDefinitionArg2.Verifiable = true;
                attributeDefinitionArg2.Prompt = "Message:";
                attributeDefinitionArg2.Tag = SD.ARG2;
                attributeDefinitionArg2.TextString = "";
                attributeDefinitionArg2.TextStyleId = textStyleId;
                attributeDefinitionArg2.Layer = blockLayer; ;
                attributeDefinitionArg2.Height = height;
                attributeDefinitionArg2.ColorIndex = blockColor;
                attributeDefinitionArg2.VerticalMode = TextVerticalMode.TextBase;
                attributeDefinitionArg2.HorizontalMode = TextHorizontalMode.TextLeft;
                attributeDefinitionArg2.AlignmentPoint = new Point3d(0, 41 + height + 1, 0);
                attributeDefinitionArg2.LockPositionInBlock = true;

                _ = btr.AppendEntity(attributeDefinitionArg2);
                trans.AddNewlyCreatedDBObject(attributeDefinitionArg2, true);


                AttributeDefinition attributeDefinitionArg3 = new AttributeDefinition()
                {
                    Position = new Point3d(0, 41 + (height * 2) + 2, 0),
                    Verifiable = true,
                    Prompt = "Message:",
                    Tag = SD.ARG1,
                    TextString = "",
                    TextStyleId = textStyleId,
                    Layer = blockLayer,
                    Height = height,
                    ColorIndex = blockColor,
                    VerticalMode = TextVerticalMode.TextBase,
                    HorizontalMode = TextHorizontalMode.TextLeft,
                    AlignmentPoint = new Point3d(0, 41 + (height * 2) + 2, 0),
                    LockPositionInBlock = true
                };

                _ = btr.AppendEntity(attributeDefinitionArg3);
                trans.AddNewlyCreatedDBObject(attributeDefinitionArg3, true);

                // The ObjectId is valid here because the record was added to the block table
                // above.
                btrId = btr.ObjectId;
            }

            return btrId;
        }

        /// <summary>
        /// Returns the id of the text style with this name, creating it in its own transaction if
        /// missing. The font file always comes from SD.SIMPLEX_FILE_NAME, whatever fileName is
        /// passed.
        /// </summary>
        public ObjectId AddTextStyle(
            string textStyleName,
            string fileName = "SIMPHEB.shx",
            double textHeight = 1.0)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId txtStyleId = ObjectId.Null;

            try
            {
                // A transaction of its own, so that disposing it leaves the caller's one open.
                using (Transaction tr = _c3dDataAccess.StartTransaction(out bool _createdDoc, true))
                {
                    TextStyleTable st = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite, false);
                    if (!st.Has(textStyleName))
                    {
                        TextStyleTableRecord str = new TextStyleTableRecord();
                        str.Name = textStyleName;
                        str.FileName = SD.SIMPLEX_FILE_NAME;
                        str.IsShapeFile = false;
                        str.TextSize = textHeight;
                        str.XScale = 1.0;
                        _ = st.Add(str);
                        tr.AddNewlyCreatedDBObject(str, true);
                        // The id is read back by name after Add, so both branches return it the
                        // same way.
                        txtStyleId = st[textStyleName];
                    }
                    else
                    {
                        txtStyleId = st[textStyleName];
                    }

                    if (_createdDoc)
                        tr.Commit();
                }
            }
            catch (Autodesk.Civil.CivilException ex)
            {
                // Every failure is only written to the command line. If it happens before the id
                // is read, the method returns ObjectId.Null.
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ex.Message);
            }
            catch (System.ArgumentException ae)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ae.Message);
            }
            catch (Exception ef)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ef.Message);
            }

            return txtStyleId;
        }


        /// <summary>
        /// function used to erease the labels that are not required
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strTag"></param>
        private void ErEraseByTag(string strKey, string strTag)
        {
            // Selects entities whose type matches SD.TYPED_VALUES and that carry xdata registered
            // under strTag. The key itself is checked afterwards, value by value.
            SelectionFilter selFilt = new SelectionFilter(
                                                                    new TypedValue[] {
                                                                                new TypedValue((int)DxfCode.Start, SD.TYPED_VALUES),
                                                                                new TypedValue((int)DxfCode.ExtendedDataRegAppName, strTag)
                                                                                      });

            PromptSelectionResult psr = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(selFilt);

            // Any status other than OK, including an empty selection, leaves the drawing
            // untouched.
            if (psr.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            ObjectId[] objIds = psr.Value.GetObjectIds();

            Database acDb = HostApplicationServices.WorkingDatabase;
            // A transaction of its own, so that disposing it leaves the caller's one open.
            using (Transaction trans = _c3dDataAccess.StartTransaction(out bool _createdDoc, true))
            {
                foreach (ObjectId objIde in objIds)
                {
                    // Objects are opened ForWrite so they can be erased. The true argument also
                    // allows opening objects that are already erased.
                    using (DBObject dbObj = trans.GetObject(objIde, OpenMode.ForWrite, true))
                    {
                        // The buffer for one application holds the application name followed by
                        // its data values. Every entry, the name included, is compared with the
                        // key.
                        ResultBuffer resultBuffer = dbObj.GetXDataForApplication(strTag);

                        //done move next
                        if (resultBuffer == null)
                            continue;

                        ResultBufferEnumerator rb = resultBuffer.GetEnumerator();

                        while (rb.MoveNext())
                        {
                            TypedValue value = rb.Current;

                            // string.Equals compares exactly and case-sensitively. For example,
                            // key "A_B_P" does not match "A_B_P2" or "a_b_p".
                            if (string.Equals(value.Value.ToString(), strKey))
                                dbObj.Erase();
                        }
                    }
                }
                if (_createdDoc)
                    trans.Commit();
            }
        }


        /// <summary>
        /// Function used to get the profile views from a given alignment 
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        private List<ProfileView> GetAllProfileViews(Alignment alignment)
        {
            // Views are returned in the order GetProfileViewIds gives. An empty list is returned
            // when the alignment has no profile views.
            List<ProfileView> junctionsCol = new List<ProfileView>();
            var profileViews = alignment.GetProfileViewIds();

            foreach (ObjectId profieViewId in profileViews)
            {
                if (profieViewId.GetObject(OpenMode.ForWrite) is ProfileView profileView)
                {
                    if (profileView != null)
                    {
                        junctionsCol.Add(profileView);
                    }
                }
            }

            return junctionsCol;
        }

        /// <summary>
        /// Opens every alignment of the active Civil 3D document for read. Callers pass this list
        /// to FindIntersectionPoints.
        /// </summary>
        public List<Alignment> GetAllAlignments()
        {
            List<Alignment> junctionsCol = new List<Alignment>();
            var alignments = CivilApplication.ActiveDocument.GetAlignmentIds();
            foreach (ObjectId AligmentId in alignments)
            {
                if (AligmentId.GetObject(OpenMode.ForRead) is Alignment alignment)
                {
                    if (alignment != null)
                    {
                        junctionsCol.Add(alignment);
                    }
                }
            }

            return junctionsCol;
        }

        /// <summary>
        /// Compares every ordered pair of different alignments, so each pair is intersected twice
        /// with roles swapped. For example, 3 alignments give 6 IntersectWith calls. Each alignment
        /// gets a top-level node even without crossings. Nodes are appended to the existing
        /// collection, so a second call adds a second set.
        /// </summary>
        public JunctionsSettingsM FindIntersectionPoints(Plane wcs, List<Alignment> allAlignments)
        {
            foreach (Alignment mainJunction in allAlignments)
            {
                JunctionM junctionTreeView = new JunctionM()
                {
                    IsChecked = false,
                    Title = $"Alineamiento {mainJunction.Name}",
                    Id = mainJunction.Id,
                    C3DEntityType = C3DEntityType.Alignment,
                    ParentItem = null
                };
                foreach (Alignment subJunction in allAlignments)
                {
                    if (mainJunction.Id == subJunction.Id) continue;

                    JunctionM subjunctionTreeView = new JunctionM()
                    {
                        IsChecked = false,
                        Title = $"Alineamiento {subJunction.Name}",
                        Id = subJunction.Id,
                        C3DEntityType = C3DEntityType.Alignment,
                        ParentItem = junctionTreeView
                    };

                    Point3dCollection intPts = new Point3dCollection();
                    try
                    {
                        // Intersections are computed in the supplied plane, and points lying on
                        // both alignments are added to intPts.
                        mainJunction.IntersectWith(subJunction, Intersect.OnBothOperands, wcs, intPts, IntPtr.Zero, IntPtr.Zero);
                    }
                    catch (Exception ex)
                    {
                        // An argument-null error, or one whose message is "Value cannot be null.", is treated as no
                        // crossing; any other error aborts the whole search with both road names.
                        if (!(ex is ArgumentNullException) && !ex.Message.Equals("Value cannot be null.", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception($"Fallo el alineamiento: {mainJunction.Name} Junction {subJunction.Name}");
                        }
                    }
                    // Crossing nodes are built from the sub-alignment's profiles. The sub node is
                    // attached only if at least one point was found, so alignments that never
                    // cross are left out of the tree.
                    CreateIntersectionPoints(subJunction, intPts, ref subjunctionTreeView);
                    if (intPts.Count > 0)
                        junctionTreeView.SubItems.Add(subjunctionTreeView);
                }
                _settings.JunctionsColl.Add(junctionTreeView);
            }

            return _settings;
        }

        private void CreateIntersectionPoints(Alignment mainJunction,
                                              Point3dCollection intPts,
                                              ref JunctionM junctionTreeView)
        {
            // One checked node per crossing point, with the point boxed in EntityAttached. That is
            // the value ProcessSubjunctionsIntersectionPoints later requires to be a Point3d.
            foreach (Point3d pt in intPts)
            {
                //its the final part
                JunctionM intPoint = new JunctionM()
                {
                    IsChecked = true,
                    Title = $"Cord X:{pt.X} Y:{pt.Y}",
                    Id = ObjectId.Null,
                    C3DEntityType = C3DEntityType.AlignmentsIntersectionPoint,
                    ParentItem = junctionTreeView,
                    EntityAttached = pt
                };

                CreateProfile(mainJunction, ref intPoint);
                junctionTreeView.SubItems.Add(intPoint);
            }


        }

        private void CreateProfile(Alignment junctionAlignment,
                                   ref JunctionM intPoint)
        {
            // Lists the profiles of the alignment passed in, which is the sub-alignment of the
            // pair, as unchecked ProfileMaster nodes. That is the only type CreateBlockOnProfile
            // positions on a view.
            foreach (Profile profile in GetAlgnmentProfiles(junctionAlignment))
            {
                string strName = $"Alignment: {profile.Name}";
                JunctionM subjunctionTreeView = new JunctionM()
                {
                    IsChecked = false,
                    Title = strName,
                    Id = profile.ObjectId,
                    C3DEntityType = C3DEntityType.ProfileMaster,
                    ParentItem = intPoint,
                    EntityAttached = null
                };
                // Titles are compared, so when two profiles share a name only the first is listed
                // under this point.
                if (!ExistsName(intPoint, strName, subjunctionTreeView))
                    intPoint.SubItems.Add(subjunctionTreeView);
            }
        }

        /// <summary>
        /// Profiles are returned in the order GetProfileIds gives.
        /// </summary>
        private List<Profile> GetAlgnmentProfiles(Alignment alignment)
        {
            List<Profile> profiles = new List<Profile>();
            var prfls = alignment.GetProfileIds();

            foreach (ObjectId profieViewId in prfls)
            {
                if (profieViewId.GetObject(OpenMode.ForRead) is Profile profile)
                {
                    if (profile != null)
                    {
                        profiles.Add(profile);
                    }
                }
            }

            return profiles;
        }
        /// <summary>
        /// Linear scan of the node's direct children only, comparing titles exactly.
        /// </summary>
        private static bool ExistsName(JunctionM root, string searchTerm, JunctionM newElement)
        {
            bool exist = false;
            foreach (JunctionM subItem in root.SubItems)
            {
                if (subItem.Title == searchTerm)
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }


        #endregion Private methdos
    }
}
