/*
 * Loads a CAD file through the CoreTech kernel wrapper and rebuilds it as a component in the vcCOM
 * host application. AskFile identifies the file type, maps it to a feature code, requests an
 * add-on license and then calls OpenFile. OpenFile opens and tessellates the file while a timer
 * moves the progress bar, counts hierarchy nodes with GetProgress, and then walks the hierarchy in
 * one of two ways: CallTH mirrors each instance as a Transform feature, while CallTHMatrix
 * flattens instances into Geometry features under the root and applies composed matrices itself.
 * Bodies become polygon sets and curves become line sets, each given a material that is created
 * the first time its name is seen. Results are strings that begin with "0" on success or with "1"
 * followed by an error message.
 */
using System;
using System.Text;
using System.Globalization;
using vcCOM;
using vcCOMgeo;
using vcCOMcreate;
using TelveVo.MathUtilities;
using System.Runtime.InteropServices;
using CoreWrapper;
using System.Collections.Generic;
using System.Timers;

namespace CoreReader.Classes
{
    /// <summary>
    /// An instance carries state across the calls of one load: node counters, curve buffers and the
    /// flag_catiav5 appearance state. AskFile must therefore run before OpenFile and the traversal
    /// methods.
    /// </summary>
    class ReaderCT
    {
        /// <summary>
        /// Kernel wrapper. Besides returning call results, it exposes native buffers (dArray,
        /// fArray, cArray, sArray, iArray) and counts that createVP fills and cFGeometry consumes.
        /// </summary>
        CoreTech reader = new CoreTech();
        /// <summary>
        /// Host application, set by AskFile. Every other method uses it for progress, components
        /// and materials.
        /// </summary>
        IvcApplication vcApp;
        /// <summary>
        /// Three coordinate lists that gCurve fills with a curve's x, y and z values. CreateCurve
        /// or CreateCurveMatrix reads them, and the traversal clears them after each curve so
        /// points do not carry into the next one.
        /// </summary>
        List<double> vert_n0 = new List<double>();
        List<double> vert_n1 = new List<double>();
        List<double> vert_n2 = new List<double>();
        /// <summary>
        /// Count of hierarchy entries found by GetProgress. It is a double so that countnodes /
        /// totnodes gives a fractional progress value, e.g. 30 of 120 nodes gives 0.25.
        /// </summary>
        private double totnodes;
        private double countnodes;
        /// <summary>
        /// Tessellation value stored by AskFile and passed into reader.OpenFile.
        /// </summary>
        private double rtesselation;
        /// <summary>
        /// For flag_catiav5 files, the first entry list reached by CallTH or CallTHMatrix.
        /// Instances in this list take their colour and material ids from generalAppearance.
        /// </summary>
        private List<uint> gvect_th = new List<uint>();
        /// <summary>
        /// Raises Timer_Tick every second while reader.OpenFile blocks, so the progress bar moves
        /// during the read.
        /// </summary>
        System.Timers.Timer Clock = new System.Timers.Timer();
        /// <summary>
        /// Tick counter for the progress animation; OpenFile resets it to 1 before each read.
        /// </summary>
        private int countopen = 1;
        /// <summary>
        /// Set by AskFile for the CGR, CATPART and CATPRODUCT types. It turns on the appearance
        /// handling in OpenFile and in both traversals, and it is passed to createGeometryOpt.
        /// </summary>
        bool flag_catiav5 = false;
        /// <summary>
        /// True until the first entry list has been captured into gvect_th; cleared at that point
        /// so that only the topmost list is kept.
        /// </summary>
        bool flag_instance = true;
        /// <summary>
        /// Appearance read in OpenFile for the root object of a flag_catiav5 file, and applied to
        /// that file's top-level instances.
        /// </summary>
        CT_APPEARANCE generalAppearance;

        // CoreTech Interface methods

        public string AskFile(string filename, IvcApplication vcApp, string path,double tesselation,int collapsed)
        {
            // Stores the tessellation value and the host for later calls, then asks the kernel for
            // the file type. Returns "0" plus the feature code on success (OpenFile appends the
            // SessionID), or "1" plus a message on failure; callers read the first character to
            // tell the two apart.
            rtesselation = tesselation;
            this.vcApp = vcApp;
            VC_OF askfile_s = new VC_OF();
            askfile_s.vc_error = 0;
            askfile_s = reader.AskFile(filename, path);
            string featurefile = "";

            // A zero vc_error means the kernel recognised the file; vc_message then carries the
            // type token instead of an error text.
            if (askfile_s.vc_error == 0)
            {
                // vc_message is decoded as ASCII and trimmed of surrounding whitespace. The
                // comparisons that follow are exact and case-sensitive, so "sat" matches no
                // branch.
                byte[] byte_type = new byte[askfile_s.vc_message.Length];
                Buffer.BlockCopy(askfile_s.vc_message, 0, byte_type, 0, askfile_s.vc_message.Length);
                string str_type = Encoding.ASCII.GetString(byte_type).Trim();
                string str_license = "";
                // Each recognised type maps to a license key, and several tokens can share one
                // key, e.g. "PRT" and "ASM" both give "ctr_proe". Types not listed leave
                // str_license empty.
                if (str_type == "SAT")
                    str_license = "ctr_acis";
                else if (str_type == "_PS" || str_type == "_PD")
                    str_license = "ctr_cads";
                else if (str_type == "DLV" || str_type == "SESSION" || str_type == "EXP" || str_type == "MODEL")
                    str_license = "ctr_cat4";
                else if (str_type == "CGR" || str_type == "CATPART" || str_type == "CATPRODUCT")
                { str_license = "ctr_cat5"; flag_catiav5 = true; }
                else if (str_type == "ARC")
                    str_license = "ctr_idea";
                else if (str_type == "IGES")
                    str_license = "ctr_iges";
                else if (str_type == "JT")
                    str_license = "ctr_jtop";
                else if (str_type == "E3I")
                    str_license = "ctr_eucl";
                else if (str_type == "ASC")
                    str_license = "ctr_mdsa";
                else if (str_type == "XT")
                    str_license = "ctr_para";
                else if (str_type == "PRT" || str_type == "ASM")
                    str_license = "ctr_proe";
                else if (str_type == "SLDPRT" || str_type == "SLDASM")
                    str_license = "ctr_swks";
                else if (str_type == "STEP")
                    str_license = "ctr_step";
                else if (str_type == "EDX")
                    str_license = "ctr_eukl";
                else if (str_type == "UGPRT" || str_type == "UGASM")
                    str_license = "ctr_unig";
                else if (str_type == "VDA")
                    str_license = "ctr_vda";
                else if (str_type == "INVPRT" || str_type == "INVASM")
                    str_license = "ctr_inve";
                // The license key doubles as the feature code.
                featurefile = str_license;

                // These three types have no license key, so their feature code is set only here.
                // Because str_license stays empty for them, the license block below is skipped and
                // OpenFile is not called.
                if (str_type == "VRML")
                    featurefile = "ctr_vrml0";
                else if (str_type == "STL")
                    featurefile = "ctr_stlX0";
                else if (str_type == "RF")
                    featurefile = "ctr_rbfc0";
                // Prefixes the success marker, e.g. "SAT" gives "0ctr_acis"; a type that matched
                // no branch gives just "0".
                featurefile = "0" + featurefile;

                // Only types that have a license key are licensed and opened.
                if (str_license != "")
                {
                    // Every key that the chain above can put in str_license has an entry here, so
                    // the indexer below always finds it.
                    Dictionary<string, string> formatDictionary = new Dictionary<string, string>();
                    formatDictionary.Add("ctr_acis", "ACIS");
                    formatDictionary.Add("ctr_cads", "CADDS");
                    formatDictionary.Add("ctr_cat4", "CATIA V4");
                    formatDictionary.Add("ctr_cat5", "CATIA V5");
                    formatDictionary.Add("ctr_eucl", "Matra EUCLID 3");
                    formatDictionary.Add("ctr_eukl", "Straessle EUKLID");
                    formatDictionary.Add("ctr_idea", "I-DEAS");
                    formatDictionary.Add("ctr_iges", "IGES");
                    formatDictionary.Add("ctr_mdsa", "MEDUSA");
                    formatDictionary.Add("ctr_para", "Parasolid");
                    formatDictionary.Add("ctr_proe", "Pro/ENGINEER");
                    formatDictionary.Add("ctr_step", "STEP");
                    formatDictionary.Add("ctr_swks", "SolidWorks");
                    formatDictionary.Add("ctr_unig", "Unigraphics");
                    formatDictionary.Add("ctr_vda", "VDA-FS");
                    formatDictionary.Add("ctr_jtop", "JTOPEN");
                    formatDictionary.Add("ctr_inve", "INVENTOR");

                    // Builds the license request string as key, "$", version, e.g. "ctr_acis$3.5".
                    string lic = str_license;
                    lic += "$";
                    lic += "3.5";
                    string aval = "";
                    // Description sent with the license request, built from the format's display
                    // name in formatDictionary.
                    string desc = "CoreTechnologie " + formatDictionary[str_license] + " Reader License";
                    string code = "";
                    // The host object itself provides the add-on licensing interface.
                    IvcAddonLicensor addonLicenceChecker = (IvcAddonLicensor)vcApp;
                    try
                    {
                        // A null license means the request was refused. Any exception from the
                        // request or from OpenFile is turned into "1" plus its message by the
                        // catch below.
                        IvcAddonLicense retLicense = addonLicenceChecker.ActivateAndRequestLicense(str_license, "3.5", desc, lic, "", aval, ref code);
                        if (retLicense == null)
                        {
                            // Returns at once, so the CallDown and the final progress update at
                            // the end of this method do not run on this path.
                            featurefile = "1" + "No license for geometry file format: " + str_license;
                            return featurefile;
                        }
                        else
                            featurefile = OpenFile(filename, collapsed,featurefile);
                    }
                    catch (Exception e)
                    {
                        featurefile = "1" + e.Message;
                    }

                }
            }
            else
            {
                // On failure vc_message holds the kernel's error text, which becomes the "1"
                // result.
                byte[] byte_type = new byte[askfile_s.vc_message.Length];
                Buffer.BlockCopy(askfile_s.vc_message, 0, byte_type, 0, askfile_s.vc_message.Length);
                string str_type = Encoding.ASCII.GetString(byte_type).Trim();
                featurefile = "1" + str_type;
            }

            // Shuts the kernel down on every path that reaches this point, whether or not the file
            // was opened.
            CallDown();
            // Sets ProgressValue to 2 once the load attempt ends; during loading the value stays
            // at fractions of at most 1.
            vcApp.setProperty("ProgressValue", 2);
            return featurefile;
        }

        /// <summary>
        /// Releases the kernel through KernelDown. AskFile calls it, and OpenFile also calls it
        /// after a successful build.
        /// </summary>
        void CallDown()
        {
            reader.KernelDown();
        }

        /// <summary>
        /// Opens and tessellates the file, builds a component named after it, fills the component
        /// from the kernel hierarchy, and renders. featurefile is the "0"-prefixed code from
        /// AskFile; the result is that code plus the component's SessionID, or "1" plus a message.
        /// Requires vcApp and rtesselation to have been set by AskFile.
        /// </summary>
        public string OpenFile(string filename,int collapsed,string featurefile)
        {
            // Collects the characters after the last '\\' or '/' for the status text, e.g.
            // "C:\\work\\pump.stp" gives "pump.stp". A name with no separator is kept whole.
            string file = "";
            int i;
            for (i = filename.Length - 1; i >= 0; i--)
            {
                if (filename[i] == '\\' || filename[i] == '/')
                    break;
                else
                    file = filename[i] + file;
            }
            vcApp.setProperty("ProgressStatus", "Reading file: " + file);

            // Restarts the tick count at 1 so that the progress shown during this read starts from
            // 0.01.
            countopen = 1;
            Clock.Interval = 1000;
            Clock.Start();
            Clock.Elapsed += new ElapsedEventHandler(Timer_Tick);
            VC_OF openfile_s = new VC_OF();
            openfile_s.vc_error = 0;
            openfile_s = reader.OpenFile(filename, rtesselation);

            // Stops and disables the timer so that no tick overwrites the progress values set
            // during the build.
            Clock.Stop();
            Clock.Enabled = false;

            // On success the kernel returns the root object id and its appearance, which feed the
            // counting and the build.
            if (openfile_s.vc_error == 0)
            {
                // Builds the component name by dropping the path and the last extension. Scanning
                // backwards, the first '.' discards what has been collected and later dots are
                // kept, e.g. "D:\\cad\\a.b.stp" gives "a.b".
                string str_name = "";
                bool flag_1 = true;
                for (i = filename.Length - 1; i >= 0; i--)
                {
                    if (filename[i] == '.' && flag_1 != false)
                    {
                        str_name = "";
                        flag_1 = false;
                    }
                    else if (filename[i] == '\\' || filename[i] == '/')
                        break;
                    else
                        str_name = filename[i] + str_name;
                }

                IvcComponent vcComponent = vcApp.createComponent(str_name);
                // Eight-character codes such as "0ctr_vda" get an "X", so every code is nine
                // characters long before the SessionID, e.g. "0ctr_vdaX" followed by the ID.
                if (featurefile.Length == 8)
                    featurefile += "X";
                featurefile += vcComponent.getProperty("SessionID").ToString();

                // Counts the nodes first so that totnodes is known when the build divides
                // countnodes by it; this call must come before CallTH or CallTHMatrix.
                GetProgress(openfile_s.vc_object_id, openfile_s.vc_appearence);
                vcApp.setProperty("ProgressStatus", "Building Model");

                // For flag_catiav5 files, the root's current appearance replaces the one returned
                // by the open call and is kept in generalAppearance for the top-level instances.
                if (flag_catiav5)
                {
                    openfile_s.vc_appearence = reader.getCurrentAppearance(openfile_s.vc_object_id, openfile_s.vc_appearence);
                    generalAppearance = openfile_s.vc_appearence;
                }
                
                // collapsed == 0 mirrors the hierarchy with nested Transform features. Any other
                // value flattens it through CallTHMatrix, starting at depth 0, where the passed
                // matrix is not applied to any geometry.
                if (collapsed == 0)
                {
                    IvcFeature vcRoot = vcComponent.RootNode.RootFeature;
                    CallTH(ref vcRoot, openfile_s.vc_object_id, openfile_s.vc_appearence);
                }
                else
                {
                    Matrix matrix = new Matrix();
                    IvcFeature vcRoot = vcComponent.RootNode.RootFeature;
                    IvcGeometryFeature vcFeature = null;
                    CallTHMatrix(ref vcRoot, ref vcFeature, openfile_s.vc_object_id, openfile_s.vc_appearence, 0, matrix,false);
                }

                try
                {
                    // Progress restarts near zero for the render step. COM and other exceptions
                    // from rebuild or render return "1" plus the message and skip the CallDown
                    // below.
                    vcApp.setProperty("ProgressStatus", "Rendering Model");
                    vcApp.setProperty("ProgressValue", 0.01);
                    vcComponent.rebuild();


                    vcApp.render();
                }
                catch (COMException e)
                {
                    return "1" + e.Message;
                }
                    catch (Exception e)
                {
                    return "1" + e.Message;
                }
            }
            else
            {
                // The kernel's error text becomes the "1" result.
                byte[] byte_msg = new byte[openfile_s.vc_message.Length];
                Buffer.BlockCopy(openfile_s.vc_message, 0, byte_msg, 0, openfile_s.vc_message.Length);
                string str_msg = Encoding.ASCII.GetString(byte_msg).Trim();
                return "1" + str_msg;
            }

            // Releases the kernel after a successful build; the error returns above leave this to
            // AskFile's CallDown.
            CallDown();

            return featurefile;
        }

        /// <summary>
        /// Elapsed handler, raised on a thread-pool thread by System.Timers.Timer. It steps
        /// ProgressValue by 0.01 per tick and wraps the count from 100 back to 2. For example,
        /// count 99 sets 0.99 and becomes 100, which resets to 2, so the next tick sets 0.02.
        /// </summary>
        public void Timer_Tick(Object sender, EventArgs eArgs)
        {
            // Ignores events from any timer other than Clock.
            if (sender == Clock)
            { 

                vcApp.setProperty("ProgressValue", (countopen * 0.01));

                countopen++;
                if (countopen == 100)
                    countopen = 2;
            }
        }

        /// <summary>
        /// Counts the nodes below ctComponent into totnodes without building anything, following
        /// the same recursion as the build. The kernel returns child ids in pages: each call from
        /// offset c yields an array ending at its first zero entry, with flag == 1 on the last page
        /// and counter holding the next offset.
        /// </summary>
        void GetProgress(uint ctComponent, CT_APPEARANCE inheritedAppearance)
        {
            List<UInt32> vect_th = new List<UInt32>();
            bool flag_0 = true;
            int c = 0;
            VC_TH transh_s;
            transh_s = new VC_TH();

            while (flag_0)
            {

                transh_s = reader.traverseHierechy(ctComponent, inheritedAppearance, c);
                if (transh_s.ct_error == 0)
                {
                    // Entries after the first zero are ignored. Ids are unsigned, so the <= 0 test
                    // catches exactly zero.
                    for (int i = 0; i < transh_s.vc_TH.Length; i++)
                    {
                        if (transh_s.vc_TH[i] <= 0)
                            break;
                        vect_th.Add(transh_s.vc_TH[i]);
                    }
                    if (transh_s.flag == 1)
                    {
                        flag_0 = false;
                    }
                    else
                    {
                        c = transh_s.counter;
                    }
                }
                else
                    flag_0 = false;
            }

            // An error on any page stops the walk and skips counting this level, including the
            // pages already read.
            if (transh_s.ct_error == 0)
            {
                // Children recurse with the appearance from the last page.
                CT_APPEARANCE nextAppearance = transh_s.vc_appearence;

                for (int i = 0; i < vect_th.Count; i++)
                {
                    uint ctSubcomponent = vect_th[i];
                    if (ctSubcomponent <= 0)
                        break;
                    totnodes++;
                    // Only entries for which Asktraverse returns 1 are descended into, via
                    // AskChild.
                    int flagCtwind = reader.Asktraverse(ctSubcomponent);
                    if (flagCtwind == 1)
                    {
                        uint ctChild = reader.AskChild(ctSubcomponent);

                        GetProgress(ctChild, nextAppearance);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the kernel hierarchy under vcFeature. An Asktraverse value of 1 becomes a named
        /// Transform feature whose Expression is the kernel's transform text, and the walk recurses
        /// into its child. A value of 2 becomes a Geometry feature with a polygon set, 3 becomes a
        /// Geometry feature with a line set, and other values are skipped. Paging follows the same
        /// rules as GetProgress.
        /// </summary>
        void CallTH(ref IvcFeature vcFeature, uint ctComponent, CT_APPEARANCE inheritedAppearance)
        {
            List<UInt32> vect_th = new List<UInt32>();
            bool flag_0 = true;
            int c = 0;
            VC_TH transh_s;
            transh_s = new VC_TH();
            while (flag_0)
            {
                transh_s = reader.traverseHierechy(ctComponent, inheritedAppearance, c);
                if (transh_s.ct_error == 0)
                {
                    for (int i = 0; i < transh_s.vc_TH.Length; i++)
                    {
                        if (transh_s.vc_TH[i] <= 0)
                            break;
                        vect_th.Add(transh_s.vc_TH[i]);
                    }
                    if (transh_s.flag == 1)
                    {
                        flag_0 = false;
                    }
                    else
                    {
                        c = transh_s.counter;
                    }
                }
                else
                {
                    flag_0 = false;
                }
            }

            byte[] byte_name = new byte[transh_s.ct_message.Length];
            Buffer.BlockCopy(transh_s.ct_message, 0, byte_name, 0, transh_s.ct_message.Length);

            if (transh_s.ct_error == 0)
            {
                // nextAppearance starts as the inherited one and is changed in place by the
                // flag_catiav5 rules, so a change made for one instance also applies to the
                // siblings that follow it.
                CT_APPEARANCE nextAppearance = inheritedAppearance;

                for (int i = 0; i < vect_th.Count; i++)
                {
                    uint ctSubcomponent = vect_th[i];
                    // The first list reached is kept as gvect_th. Because the first call is on the
                    // root, that list holds the top-level entries.
                    if (flag_catiav5 && flag_instance)
                    {
                        gvect_th = vect_th;
                        flag_instance = false;
                    }
                    if (ctSubcomponent <= 0)
                        break;

                    // Each visited entry advances progress by one node out of totnodes.
                    countnodes++;
                    vcApp.setProperty("ProgressValue", (countnodes / totnodes));
                    

                    int flagCtwind = reader.Asktraverse(ctSubcomponent);

                    switch (flagCtwind)
                    {
                        case 1:                        
                            // Top-level instances take the colour and material ids that were read
                            // for the root.
                            if (flag_catiav5)
                                if (gvect_th.Contains(ctSubcomponent))
                                {
                                    nextAppearance.color_id = generalAppearance.color_id;
                                    nextAppearance.material_id = generalAppearance.material_id;
                                }

                            // If both ids are still zero, the kernel is asked for the instance's
                            // own appearance.
                            if (flag_catiav5)
                                if (nextAppearance.color_id == 0 && nextAppearance.material_id == 0)
                                    nextAppearance = reader.getCurrentAppearance(ctSubcomponent, nextAppearance);

                            IvcFeature vcChild = vcFeature.createFeature("Transform");

                            VC_Char char_s = reader.getCTObjectName(ctSubcomponent);
                            byte[] byte_ctname = new byte[char_s.text.Length];
                            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
                            string str_ctname = Encoding.ASCII.GetString(byte_ctname).Trim();
                            // Setting the name is wrapped in a try block whose catch discards any
                            // error, so a rejected name leaves the feature's default name.
                            try
                            {
                                vcChild.setProperty("Name", str_ctname);
                            }
                            catch (Exception e)
                            {
                            }
                            // The transform text is passed unparsed to the Expression property
                            // here; CallTHMatrix parses the same text into numbers.
                            char_s = reader.fetchAndSetTransform(ctSubcomponent);
                            byte_ctname = new byte[char_s.text.Length];
                            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
                            string str_transform_matrix = Encoding.ASCII.GetString(byte_ctname).Trim();
                            vcChild.setProperty("Expression", str_transform_matrix);

                            uint ctChild = reader.AskChild(ctSubcomponent);
                            CallTH(ref vcChild, ctChild, nextAppearance);
                            break;
                        case 2:
                            // cGeometryOpt adds the body under the current feature, which the
                            // Transform features above it position.
                            cGeometryOpt(ref vcFeature, ctSubcomponent, nextAppearance);
                            break;
                        case 3:
                            // gCurve must run before CreateCurve, which reads the shared vert_n
                            // lists. Clearing the lists afterwards keeps this curve's points out
                            // of the next one.
                            gCurve(ctSubcomponent);
                            CreateCurve(ctSubcomponent, ref vcFeature, nextAppearance);
                            vert_n0.Clear();
                            vert_n1.Clear();
                            vert_n2.Clear();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Geometry feature for objectm with one polygon set per face. Face ids are
        /// gathered in pages from createGeometry, using the same offset and flag == 1 rules as the
        /// hierarchy walk, and each id is passed to cFGeometry. Returns false as soon as any face
        /// returns false.
        /// </summary>
        bool cGeometry(ref IvcFeature vcFeature, uint objectm, CT_APPEARANCE inheritedAppearance)
        {
            List<uint> childs = new List<uint>();
            bool flag_0 = true;
            int c = 0;
            VC_CG crgeo_s = new VC_CG();

            while (flag_0)
            {
                crgeo_s = reader.createGeometry(objectm, inheritedAppearance, c);
                for (int i = 0; i < crgeo_s.vc_childs.Length; i++)
                {
                    if (crgeo_s.vc_childs[i] <= 0)
                        break;
                    childs.Add(crgeo_s.vc_childs[i]);
                }
                if (crgeo_s.flag == 1)
                {
                    flag_0 = false;
                }
                else
                {
                    c = crgeo_s.counter;
                }
            }
            VC_Char char_s = reader.getCTObjectName(objectm);
            byte[] byte_ctname = new byte[char_s.text.Length];
            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
            string str_ctname = Encoding.ASCII.GetString(byte_ctname).Trim();

            IvcGeometryFeature vcFGeo = (IvcGeometryFeature)vcFeature.createFeature("Geometry");
            try
            {
                vcFGeo.setProperty("Name", str_ctname);
            }
            catch (Exception e)
            {
            }

            for (int i = 0; i < childs.Count; i++)
            {
                uint ctChild = childs[i];
                // All faces use the appearance from the last page.
                CT_APPEARANCE nextAppearance = crgeo_s.vc_appearence;
                if (!cFGeometry(ctChild, ref vcFGeo, nextAppearance))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a polygon set for one face from the native buffers that createVP fills, and gives
        /// it the material named by createFaceGeometry. Reading those buffers through pointers
        /// requires the unsafe context; the pointers and counts are reset afterwards.
        /// </summary>
        unsafe bool cFGeometry(uint objectm, ref IvcGeometryFeature geo, CT_APPEARANCE inheritedAppearance)
        {
            VC_CF crf_s = reader.createFaceGeometry(objectm, inheritedAppearance);

            // Only the first namelength bytes form the material name. The name is not trimmed, so
            // it is used exactly as returned.
            byte[] byte_material = new byte[crf_s.namelength];
            Buffer.BlockCopy(crf_s.name, 0, byte_material, 0, crf_s.namelength);
            string str_material = Encoding.ASCII.GetString(byte_material);

            // Materials are shared by name: properties are set only when the name is new, so the
            // first face that uses a name defines its colours.
            IvcMaterial vcMaterial = vcApp.findMaterial(str_material);
            if (vcMaterial == null)
            {
                vcMaterial = vcApp.createMaterial(str_material);
                double _3DSMax_diff = 1.5;
                double _3DSMax_ambi = 0.1;

                double[] diff = new double[3];
                double[] ambi = new double[3];
                double[] spec = new double[3];

                // When flagmaterialnull is set, diffuse is taken from diffmaterialnull instead of
                // diff.
                if (crf_s.flagmaterialnull)
                {
                    // Channels in the range 0..255 become fractions; diffuse is scaled by 1.5,
                    // ambient by 0.1, and specular is left unscaled. For example, diffuse 170
                    // gives 0.667 × 1.5 = 1.0, and ambient 255 gives 0.1.
                    diff[0] = (crf_s.diffmaterialnull[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diffmaterialnull[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diffmaterialnull[2] / 255.0) * _3DSMax_diff;
                }
                else
                {
                    diff[0] = (crf_s.diff[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diff[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diff[2] / 255.0) * _3DSMax_diff;
                }

                ambi[0] = (crf_s.ambient[0] / 255.0) * _3DSMax_ambi;
                ambi[1] = (crf_s.ambient[1] / 255.0) * _3DSMax_ambi;
                ambi[2] = (crf_s.ambient[2] / 255.0) * _3DSMax_ambi;
                spec[0] = (crf_s.specular[0] / 255.0);
                spec[1] = (crf_s.specular[1] / 255.0);
                spec[2] = (crf_s.specular[2] / 255.0);

                vcMaterial.setProperty("Diffuse", diff);
                vcMaterial.setProperty("Ambient", ambi);
                vcMaterial.setProperty("Specular", spec);
                vcMaterial.setProperty("Shininess", crf_s.shine);
                // Opacity is the complement of trans, e.g. trans 0.25 gives 0.75.
                vcMaterial.setProperty("Opacity", 1f - crf_s.trans);

            }

            IvcFastPolygonSet VCBodySet = (IvcFastPolygonSet)geo.Geometry.createPolygonSet();

            reader.createVP(objectm);
            // Vertices arrive packed as x,y,z per point and are transposed into a 3 × verticesno
            // array, with column i holding point i. flagvertices 0 means doubles in dArray; any
            // other value means floats in fArray.
            double[,] point = new double[3, reader.verticesno];
            ulong i;
            for (i = 0; i < reader.verticesno; i++)
            {
                if (reader.flagvertices == 0)
                {
                    point[0, i] = (*((double*)reader.dArray + i * 3));
                    point[1, i] = (*((double*)reader.dArray + (i * 3 + 1)));
                    point[2, i] = (*((double*)reader.dArray + (i * 3 + 2)));
                }
                else
                {
                    point[0, i] = (*((float*)reader.fArray + i * 3));
                    point[1, i] = (*((float*)reader.fArray + (i * 3 + 1)));
                    point[2, i] = (*((float*)reader.fArray + (i * 3 + 2)));
                }
            }
            // Clears the wrapper's vertex pointers and count so that the next face cannot read
            // this face's data.
            reader.dArray = null;
            reader.fArray = null;
            reader.verticesno = 0;

            VCBodySet.setAllPointPositions(point, false);

            // Each triangle takes four slots: the corner count 3, then its three vertex indices.
            // For example, indices 0,1,2,2,1,3 give 3,0,1,2,3,2,1,3. indexno / 3 is the triangle
            // count, so any indices beyond a multiple of 3 are ignored.
            int[] index = new int[(reader.indexno / 3) * 4];

            for (i = 0; i < reader.indexno / 3; i++)
            {
                // flagindices selects the index width: 0 means bytes in cArray, 1 means ushorts in
                // sArray, and any other value means ints in iArray.
                if (reader.flagindices == 0)
                {
                    index[i * 4] = 3;
                    index[i * 4 + 1] = (*((byte*)reader.cArray + i * 3));
                    index[i * 4 + 2] = (*((byte*)reader.cArray + i * 3 + 1));
                    index[i * 4 + 3] = (*((byte*)reader.cArray + i * 3 + 2));
                }
                else if (reader.flagindices == 1)
                {
                    index[i * 4] = 3;
                    index[i * 4 + 1] = (*((ushort*)reader.sArray + i * 3));
                    index[i * 4 + 2] = (*((ushort*)reader.sArray + i * 3 + 1));
                    index[i * 4 + 3] = (*((ushort*)reader.sArray + i * 3 + 2));
                }
                else
                {
                    index[i * 4] = 3;
                    index[i * 4 + 1] = (*((int*)reader.iArray + i * 3));
                    index[i * 4 + 2] = (*((int*)reader.iArray + i * 3 + 1));
                    index[i * 4 + 3] = (*((int*)reader.iArray + i * 3 + 2));
                }
            }
            // Clears the index pointers and count for the same reason as the vertex ones.
            reader.cArray = null;
            reader.sArray = null;
            reader.iArray = null;
            reader.indexno = 0;

            VCBodySet.setAllPolygons(index, true);
            VCBodySet.setProperty("Material", str_material);

            return true;
        }

        /// <summary>
        /// Builds one Geometry feature with one polygon set for objectm from createGeometryOpt,
        /// which returns whole vertex and polygon arrays instead of face-by-face buffers. The
        /// flag_catiav5 state is passed to the kernel. Materials follow the same name-sharing and
        /// scaling rules as cFGeometry.
        /// </summary>
        bool cGeometryOpt(ref IvcFeature vcFeature, uint objectm, CT_APPEARANCE inheritedAppearance)
        {
            VC_Char char_s = reader.getCTObjectName(objectm);
            byte[] byte_ctname = new byte[char_s.text.Length];
            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
            string str_ctname = Encoding.ASCII.GetString(byte_ctname).Trim();

            IvcGeometryFeature vcFGeo = (IvcGeometryFeature)vcFeature.createFeature("Geometry");
            try
            {
                vcFGeo.setProperty("Name", str_ctname);
            }
            catch (Exception e)
            {
            }
            VC_BODY assbody_s = reader.createGeometryOpt(objectm, inheritedAppearance, flag_catiav5);

            byte[] byte_material = new byte[assbody_s.vccf.namelength];
            Buffer.BlockCopy(assbody_s.vccf.name, 0, byte_material, 0, assbody_s.vccf.namelength);
            string str_material = Encoding.ASCII.GetString(byte_material);

            IvcMaterial vcMaterial = vcApp.findMaterial(str_material);
            if (vcMaterial == null)
            {
                vcMaterial = vcApp.createMaterial(str_material);
                double _3DSMax_diff = 1.5;
                double _3DSMax_ambi = 0.1;

                double[] diff = new double[3];
                double[] ambi = new double[3];
                double[] spec = new double[3];

                if (assbody_s.vccf.flagmaterialnull)
                {
                    diff[0] = (assbody_s.vccf.diffmaterialnull[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (assbody_s.vccf.diffmaterialnull[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (assbody_s.vccf.diffmaterialnull[2] / 255.0) * _3DSMax_diff;
                }
                else
                {
                    diff[0] = (assbody_s.vccf.diff[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (assbody_s.vccf.diff[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (assbody_s.vccf.diff[2] / 255.0) * _3DSMax_diff;
                }

                ambi[0] = (assbody_s.vccf.ambient[0] / 255.0) * _3DSMax_ambi;
                ambi[1] = (assbody_s.vccf.ambient[1] / 255.0) * _3DSMax_ambi;
                ambi[2] = (assbody_s.vccf.ambient[2] / 255.0) * _3DSMax_ambi;

                spec[0] = (assbody_s.vccf.specular[0] / 255.0);
                spec[1] = (assbody_s.vccf.specular[1] / 255.0);
                spec[2] = (assbody_s.vccf.specular[2] / 255.0);

                vcMaterial.setProperty("Diffuse", diff);
                vcMaterial.setProperty("Ambient", ambi);
                vcMaterial.setProperty("Specular", spec);
                vcMaterial.setProperty("Shininess", assbody_s.vccf.shine);
                vcMaterial.setProperty("Opacity", 1f - assbody_s.vccf.trans);

            }

            IvcFastPolygonSet VCBodySet = (IvcFastPolygonSet)vcFGeo.Geometry.createPolygonSet();
            // Vertices and polygons are passed straight through with no transform, since the
            // Transform features above this one position them.
            VCBodySet.setAllPointPositions(assbody_s.vertices, false);
            VCBodySet.setAllPolygons(assbody_s.polys, true);
            VCBodySet.setProperty("Material", str_material);

            return true;
        }

        /// <summary>
        /// Flattens the hierarchy for collapsed mode. At depth 0 (flagmatrix 0), each instance
        /// becomes a Geometry feature under vcRoot whose PositionMatrix is the instance's
        /// transform, and everything below it is merged into that one feature. Deeper instances
        /// create no features; their transforms are combined into matrix and applied to the
        /// vertices. flag_feature decides whether bodies and curves go into vcFeature or into new
        /// features under vcRoot.
        /// </summary>
        void CallTHMatrix(ref IvcFeature vcRoot, ref IvcGeometryFeature vcFeature, uint ctComponent, CT_APPEARANCE inheritedAppearance, int flagmatrix, Matrix matrix, bool flag_feature)
        {
            List<UInt32> vect_th = new List<UInt32>();
            bool flag_0 = true;
            int c = 0;
            VC_TH transh_s;
            transh_s = new VC_TH();
            while (flag_0)
            {
                transh_s = reader.traverseHierechy(ctComponent, inheritedAppearance, c);
                if (transh_s.ct_error == 0)
                {
                    for (int i = 0; i < transh_s.vc_TH.Length; i++)
                    {
                        if (transh_s.vc_TH[i] <= 0)
                            break;
                        vect_th.Add(transh_s.vc_TH[i]);
                    }
                    if (transh_s.flag == 1)
                    {
                        flag_0 = false;
                    }
                    else
                    {
                        c = transh_s.counter;
                    }
                }
                else
                {
                    flag_0 = false;
                }
            }

            if (transh_s.ct_error == 0)
            {

                // Unlike CallTH, children start from the appearance of the last page rather than
                // the inherited one.
                CT_APPEARANCE nextAppearance = transh_s.vc_appearence;
                int flag_end = 0;

                for (int i = 0; i < vect_th.Count; i++)
                {
                    uint ctSubcomponent = vect_th[i];
                    if (flag_catiav5 && flag_instance)
                    {
                        gvect_th = vect_th;
                        flag_instance = false;
                    }

                    if (ctSubcomponent <= 0 || flag_end != 0)
                        break;

                    countnodes++;
                    vcApp.setProperty("ProgressValue", (countnodes / totnodes));
                    int flagCtwind = reader.Asktraverse(ctSubcomponent);

                    switch (flagCtwind)
                    {
                        case 1:
                            if (flag_catiav5)
                                if (gvect_th.Contains(ctSubcomponent))
                                {
                                    nextAppearance.color_id = generalAppearance.color_id;
                                    nextAppearance.material_id = generalAppearance.material_id;
                                }

                                if (flag_catiav5)
                                    if (nextAppearance.color_id == 0 && nextAppearance.material_id == 0)
                                        nextAppearance = reader.getCurrentAppearance(ctSubcomponent, nextAppearance);
                            
                            // Entries reached through this instance go into an existing feature.
                            flag_feature = true;

                            // Parses the transform text into 16 numbers. Characters from index 4
                            // up to, but not including, the last one are split on commas and read
                            // with the invariant culture, so '.' is the decimal point in every
                            // locale. The value after the last comma is stored after the loop. mat
                            // has 16 slots, so the text must hold at most 16 values.
                            VC_Char char_s = reader.fetchAndSetTransform(ctSubcomponent);
                            byte[] byte_ctname = new byte[char_s.text.Length];
                            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
                            string str_matrix = Encoding.ASCII.GetString(byte_ctname).Trim();
                            double[] mat = new double[16];
                            string matel = "";
                            int j = 0;
                            for (int i2 = 4; i2 < str_matrix.Length - 1; i2++)
                            {
                                if (str_matrix[i2] == ',')
                                {
                                    mat[j] = Convert.ToDouble(matel, CultureInfo.InvariantCulture);
                                    matel = "";
                                    j++;
                                }
                                else
                                {
                                    matel += str_matrix[i2];
                                }
                            }
                            mat[j] = Convert.ToDouble(matel, CultureInfo.InvariantCulture);

                            uint ctChild = reader.AskChild(ctSubcomponent);


                            // At depth 0 the instance becomes its own feature, positioned by mat2.
                            // The recursion at depth 1 targets that feature, with mat2 as matrix.
                            if (flagmatrix == 0)
                            {
                                Matrix mat2 = new Matrix();

                                // The values are taken four per vector, in the order N, O, A, P.
                                mat2.N = new Vector(mat[0], mat[1], mat[2], mat[3]);
                                mat2.O = new Vector(mat[4], mat[5], mat[6], mat[7]);
                                mat2.A = new Vector(mat[8], mat[9], mat[10], mat[11]);
                                mat2.P = new Vector(mat[12], mat[13], mat[14], mat[15]);

                                IvcGeometryFeature vcChild = (IvcGeometryFeature)vcRoot.createFeature("Geometry");
                                vcChild.setProperty("PositionMatrix", mat2.Array);

                                char_s = reader.getCTObjectName(ctSubcomponent);
                                byte_ctname = new byte[char_s.text.Length];
                                Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
                                string str_ctname = Encoding.ASCII.GetString(byte_ctname).Trim();
                                try
                                {
                                    vcChild.setProperty("Name", str_ctname);
                                }
                                catch (Exception e)
                                {
                                }

                                CallTHMatrix(ref vcRoot, ref vcChild, ctChild, nextAppearance, 1, mat2, flag_feature);

                            }
                            else
                            {
                                // At depth 1 the child's transform is used alone, because the
                                // enclosing feature's PositionMatrix already places that level.
                                // From depth 2 on, it is premultiplied by the accumulated matrix.
                                // For example, root instance A sets the feature's matrix; instance
                                // B inside A yields matrix B at depth 2; instance C inside B
                                // yields B × C at depth 3.
                                Matrix mat1 = new Matrix();

                                mat1.N = new Vector(mat[0], mat[1], mat[2], mat[3]);
                                mat1.O = new Vector(mat[4], mat[5], mat[6], mat[7]);
                                mat1.A = new Vector(mat[8], mat[9], mat[10], mat[11]);
                                mat1.P = new Vector(mat[12], mat[13], mat[14], mat[15]);


                                Matrix mat3 = null;
                                if (flagmatrix > 1)
                                {
                                    mat3 = matrix * mat1;
                                }
                                else
                                    mat3 = mat1;

                                int flagmat = flagmatrix + 1;
                                CallTHMatrix(ref vcRoot, ref vcFeature, ctChild, nextAppearance, flagmat, mat3, flag_feature);
                            }
                            // At depth 0 this resets to false, so later root-level bodies and
                            // curves get their own feature; at deeper levels it stays true.
                            flag_feature = flagmatrix != 0;
                            break;
                        case 2:
                            // A body at root level gets its own named Geometry feature under
                            // vcRoot; otherwise it is added to the feature of the enclosing
                            // instance.
                            if (!flag_feature)
                            {
                                VC_Char char_s1 = reader.getCTObjectName(ctSubcomponent);
                                byte[] byte_ctname1 = new byte[char_s1.text.Length];
                                Buffer.BlockCopy(char_s1.text, 0, byte_ctname1, 0, char_s1.text.Length);
                                string str_ctname = Encoding.ASCII.GetString(byte_ctname1).Trim();

                                IvcGeometryFeature vcChild = (IvcGeometryFeature)vcRoot.createFeature("Geometry");
                                try
                                {
                                    vcChild.setProperty("Name", str_ctname);
                                }
                                catch (Exception e)
                                {
                                }

                                cGeometryMatrix(ref vcChild, ctSubcomponent, nextAppearance, flagmatrix, matrix);
                            }
                            else
                                cGeometryMatrix(ref vcFeature, ctSubcomponent, nextAppearance, flagmatrix, matrix);
                            break;
                        case 3:
                            // gCurve fills the shared vert_n lists before CreateCurveMatrix reads
                            // them, and the lists are cleared afterwards, as in CallTH.
                            gCurve(ctSubcomponent);
                            if (!flag_feature)
                            {
                                VC_Char char_s2 = reader.getCTObjectName(ctSubcomponent);
                                byte[] byte_ctname2 = new byte[char_s2.text.Length];
                                Buffer.BlockCopy(char_s2.text, 0, byte_ctname2, 0, char_s2.text.Length);
                                string str_ctname = Encoding.ASCII.GetString(byte_ctname2).Trim();

                                IvcGeometryFeature vcChild = (IvcGeometryFeature)vcRoot.createFeature("Geometry");
                                try
                                {
                                    vcChild.setProperty("Name", str_ctname);
                                }
                                catch (Exception e)
                                {
                                }
                                CreateCurveMatrix(ctSubcomponent, ref vcChild, nextAppearance, flagmatrix, matrix);
                            }
                            else
                                CreateCurveMatrix(ctSubcomponent, ref vcFeature, nextAppearance, flagmatrix, matrix);

                            vert_n0.Clear();
                            vert_n1.Clear();
                            vert_n2.Clear();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the polygon set for objectm to geo, using the same material rules as cGeometryOpt.
        /// From depth 2 on, every vertex is transformed by matrix; at depths 0 and 1 the vertices
        /// stay as returned, because the feature's own matrix places them.
        /// </summary>
        bool cGeometryMatrix(ref IvcGeometryFeature geo, uint objectm, CT_APPEARANCE inheritedAppearance, int flagmatrix, Matrix matrix)
        {
            VC_BODY assbody_s = reader.createGeometryOpt(objectm, inheritedAppearance, flag_catiav5);

            byte[] byte_material = new byte[assbody_s.vccf.namelength];
            Buffer.BlockCopy(assbody_s.vccf.name, 0, byte_material, 0, assbody_s.vccf.namelength);
            string str_material = Encoding.ASCII.GetString(byte_material);

            IvcMaterial vcMaterial = vcApp.findMaterial(str_material);
            if (vcMaterial == null)
            {
                vcMaterial = vcApp.createMaterial(str_material);
                double _3DSMax_diff = 1.5;
                double _3DSMax_ambi = 0.1;

                double[] diff = new double[3];
                double[] ambi = new double[3];
                double[] spec = new double[3];

                if (assbody_s.vccf.flagmaterialnull)
                {
                    diff[0] = (assbody_s.vccf.diffmaterialnull[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (assbody_s.vccf.diffmaterialnull[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (assbody_s.vccf.diffmaterialnull[2] / 255.0) * _3DSMax_diff;
                }
                else
                {
                    diff[0] = (assbody_s.vccf.diff[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (assbody_s.vccf.diff[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (assbody_s.vccf.diff[2] / 255.0) * _3DSMax_diff;
                }

                ambi[0] = (assbody_s.vccf.ambient[0] / 255.0) * _3DSMax_ambi;
                ambi[1] = (assbody_s.vccf.ambient[1] / 255.0) * _3DSMax_ambi;
                ambi[2] = (assbody_s.vccf.ambient[2] / 255.0) * _3DSMax_ambi;

                spec[0] = (assbody_s.vccf.specular[0] / 255.0);
                spec[1] = (assbody_s.vccf.specular[1] / 255.0);
                spec[2] = (assbody_s.vccf.specular[2] / 255.0);

                vcMaterial.setProperty("Diffuse", diff);
                vcMaterial.setProperty("Ambient", ambi);
                vcMaterial.setProperty("Specular", spec);
                vcMaterial.setProperty("Shininess", assbody_s.vccf.shine);
                vcMaterial.setProperty("Opacity", 1f - assbody_s.vccf.trans);

            }

            IvcFastPolygonSet VCBodySet = (IvcFastPolygonSet)geo.Geometry.createPolygonSet();
            if (flagmatrix > 1)
            {
                Vector vc = new Vector();
                // vertices is a 3 × N array, so Length / 3 is the point count N.
                for (int i = 0; i < (assbody_s.vertices.Length / 3); i++)
                {
                    vc.X = assbody_s.vertices[0, i];
                    vc.Y = assbody_s.vertices[1, i];
                    vc.Z = assbody_s.vertices[2, i];

                    Vector trans = matrix * vc;
                    assbody_s.vertices[0, i] = trans.X;
                    assbody_s.vertices[1, i] = trans.Y;
                    assbody_s.vertices[2, i] = trans.Z;
                }
            }

            VCBodySet.setAllPointPositions(assbody_s.vertices, false);
            VCBodySet.setAllPolygons(assbody_s.polys, true);
            VCBodySet.setProperty("Material", str_material);

            return true;
        }

        /// <summary>
        /// Collects every vertex of curve ctobject into vert_n0..2 by paging AskCurve. Each call
        /// from vertexIndex returns totvertices points; flagvertices == 1 ends the loop, and
        /// otherwise novertices gives the next start. This method only appends, so callers clear
        /// the lists.
        /// </summary>
        void gCurve(uint ctobject)
        {
            int vertexIndex = 0;
            bool flag_0 = true;
            
            while (flag_0)
            {
                VC_VP edges_s = reader.AskCurve(ctobject, vertexIndex);

                for (int i = 0; i < edges_s.totvertices; i++)
                {
                        vert_n0.Add(edges_s.vertice[0, i]);
                        vert_n1.Add(edges_s.vertice[1, i]);
                        vert_n2.Add(edges_s.vertice[2, i]);
                }
                if (edges_s.flagvertices == 1)
                {
                    flag_0 = false;
                }
                else
                {
                    vertexIndex = edges_s.novertices;
                }
            }
        }

        /// <summary>
        /// Adds a named Geometry feature under vcFeature holding one compact line set with a single
        /// polyline through the points gathered by gCurve. The material comes from
        /// createFaceGeometry and follows the same name-sharing and scaling rules as cFGeometry.
        /// </summary>
        void CreateCurve(uint ctobject, ref IvcFeature vcFeature, CT_APPEARANCE inheritedAppearance)
        {
            VC_Char char_s = reader.getCTObjectName(ctobject);
            byte[] byte_ctname = new byte[char_s.text.Length];
            Buffer.BlockCopy(char_s.text, 0, byte_ctname, 0, char_s.text.Length);
            string str_ctname = Encoding.ASCII.GetString(byte_ctname).Trim();

            IvcGeometryFeature vcChild = (IvcGeometryFeature)vcFeature.createFeature("Geometry");
            try
            {
                vcChild.setProperty("Name", str_ctname);
            }
            catch (Exception e)
            {
            }

            VC_CF crf_s = reader.createFaceGeometry(ctobject, inheritedAppearance);

            byte[] byte_material = new byte[crf_s.namelength];
            Buffer.BlockCopy(crf_s.name, 0, byte_material, 0, crf_s.namelength);
            string str_material = Encoding.ASCII.GetString(byte_material);

            IvcMaterial vcMaterial = vcApp.findMaterial(str_material);
            if (vcMaterial == null)
            {
                vcMaterial = vcApp.createMaterial(str_material);
                double _3DSMax_diff = 1.5;
                double _3DSMax_ambi = 0.1;

                double[] diff = new double[3];
                double[] ambi = new double[3];
                double[] spec = new double[3];

                if (crf_s.flagmaterialnull)
                {
                    diff[0] = (crf_s.diffmaterialnull[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diffmaterialnull[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diffmaterialnull[2] / 255.0) * _3DSMax_diff;
                }
                else
                {
                    diff[0] = (crf_s.diff[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diff[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diff[2] / 255.0) * _3DSMax_diff;
                }

                ambi[0] = (crf_s.ambient[0] / 255.0) * _3DSMax_ambi;
                ambi[1] = (crf_s.ambient[1] / 255.0) * _3DSMax_ambi;
                ambi[2] = (crf_s.ambient[2] / 255.0) * _3DSMax_ambi;
                spec[0] = (crf_s.specular[0] / 255.0);
                spec[1] = (crf_s.specular[1] / 255.0);
                spec[2] = (crf_s.specular[2] / 255.0);

                vcMaterial.setProperty("Diffuse", diff);
                vcMaterial.setProperty("Ambient", ambi);
                vcMaterial.setProperty("Specular", spec);
                vcMaterial.setProperty("Shininess", crf_s.shine);
                vcMaterial.setProperty("Opacity", 1f - crf_s.trans);

            }

            IvcGeometryContainer3 VCLineSet = (IvcGeometryContainer3)vcChild.Geometry;
            IvcFastCompactLineSet line3d = (IvcFastCompactLineSet)VCLineSet.createCompactLineSet();
            // Interleaves the three lists into x,y,z triples, e.g. x = [0,1], y = [0,0], z = [5,5]
            // give [0,0,5,1,0,5]. All three lists have the same length, because gCurve appends to
            // each one for every point.
            double[] point = new double[vert_n1.Count * 3];

            int j = 0;
            for (int t = 0; t < vert_n1.Count; t++)
            {
                point[j] = vert_n0[t];
                point[j + 1] = vert_n1[t];
                point[j + 2] = vert_n2[t];
                j += 3;
            }
            // addLine receives all the points as one connected line.
            line3d.addLine(point);
            line3d.setProperty("Material", str_material);
        }

        /// <summary>
        /// Works like CreateCurve, except that the line set goes into the given feature, no name is
        /// set here because callers name any new features, and from depth 2 on the points are
        /// transformed by matrix.
        /// </summary>
        void CreateCurveMatrix(uint ctobject, ref IvcGeometryFeature vcFeature, CT_APPEARANCE inheritedAppearance, int flagmatrix, Matrix matrix)
        {
            VC_CF crf_s = reader.createFaceGeometry(ctobject, inheritedAppearance);

            byte[] byte_material = new byte[crf_s.namelength];
            Buffer.BlockCopy(crf_s.name, 0, byte_material, 0, crf_s.namelength);
            string str_material = Encoding.ASCII.GetString(byte_material);

            IvcMaterial vcMaterial = vcApp.findMaterial(str_material);
            if (vcMaterial == null)
            {
                vcMaterial = vcApp.createMaterial(str_material);
                double _3DSMax_diff = 1.5;
                double _3DSMax_ambi = 0.1;

                double[] diff = new double[3];
                double[] ambi = new double[3];
                double[] spec = new double[3];

                if (crf_s.flagmaterialnull)
                {
                    diff[0] = (crf_s.diffmaterialnull[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diffmaterialnull[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diffmaterialnull[2] / 255.0) * _3DSMax_diff;
                }
                else
                {
                    diff[0] = (crf_s.diff[0] / 255.0) * _3DSMax_diff;
                    diff[1] = (crf_s.diff[1] / 255.0) * _3DSMax_diff;
                    diff[2] = (crf_s.diff[2] / 255.0) * _3DSMax_diff;
                }

                ambi[0] = (crf_s.ambient[0] / 255.0) * _3DSMax_ambi;
                ambi[1] = (crf_s.ambient[1] / 255.0) * _3DSMax_ambi;
                ambi[2] = (crf_s.ambient[2] / 255.0) * _3DSMax_ambi;
                spec[0] = (crf_s.specular[0] / 255.0);
                spec[1] = (crf_s.specular[1] / 255.0);
                spec[2] = (crf_s.specular[2] / 255.0);

                vcMaterial.setProperty("Diffuse", diff);
                vcMaterial.setProperty("Ambient", ambi);
                vcMaterial.setProperty("Specular", spec);
                vcMaterial.setProperty("Shininess", crf_s.shine);
                vcMaterial.setProperty("Opacity", 1f - crf_s.trans);

            }

            IvcGeometryContainer3 VCLineSet = (IvcGeometryContainer3)vcFeature.Geometry;
            IvcFastCompactLineSet line3d = (IvcFastCompactLineSet)VCLineSet.createCompactLineSet();
            double[] point = new double[vert_n1.Count * 3];

            int j = 0;
            for (int t = 0; t < vert_n1.Count; t++)
            {
                point[j] = vert_n0[t];
                point[j + 1] = vert_n1[t];
                point[j + 2] = vert_n2[t];
                j += 3;
            }
            // Depths 0 and 1 keep the points as returned, matching cGeometryMatrix, so bodies and
            // curves in the same feature share one frame.
            if (flagmatrix > 1)
            {
                Vector vc = new Vector();
                j = 0;
                for (int i = 0; i < (point.Length / 3); i++)
                {
                    vc.X = point[j];
                    vc.Y = point[j + 1];
                    vc.Z = point[j + 2];

                    Vector trans = matrix * vc;
                    point[j] = trans.X;
                    point[j + 1] = trans.Y;
                    point[j + 2] = trans.Z;
                    j += 3;
                }
            }
            line3d.addLine(point);
            line3d.setProperty("Material", str_material);
        }
        void GetNurbs(uint ctobject)
        {

        }

    };
}
