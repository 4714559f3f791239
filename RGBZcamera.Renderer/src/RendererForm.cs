/*
 * Runs the renderer window. It finds recordings under the data directory's input folder and keeps
 * the option checkboxes consistent with each other. It starts processing on a worker thread and
 * tears it down through RendererProgram. While a run is active, the style buttons set
 * StyleSelector.SelectedOutput and the stage buttons select the first node of a matching type in
 * nodeComboBox. The property grid edits whichever node is selected, and UpdateStageButtons keeps
 * the stage buttons in step however that node got selected. StopVideo clears the scheduler and
 * topology off the UI thread, then uses BeginInvoke to restore the idle layout and the option
 * states.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using RGBZcamera.Library;
using RGBZcamera.Library.AbstractedLines;
using RGBZcamera.Library.Config;
using RGBZcamera.Library.FillIn;
using RGBZcamera.Library.XToon;
using VideoLib;
using VideoLib.Filters;
using VideoLib.OpenGL;
using VideoLib.Vision;
using RGBZcamera.Library.Hatching;
using RGBZcamera.Library.WinnemoellerAbstraction;

namespace RGBZcamera.Renderer {
    public partial class RendererForm : Form {
        public RendererForm() {
            InitializeComponent();
            // Mono's TableLayoutPanel leaves the row-spanning left panel out of its preferred size
            // (an auto-sized form shrinks to one pixel high) and spreads spare height over auto-sized
            // rows, pushing the settings off the form: there the form and the left rows keep fixed sizes.
            if( Type.GetType( "Mono.Runtime" ) != null ) {
                AutoSize = false;
                leftTableLayoutPanel.RowStyles[0] = new RowStyle( SizeType.Absolute, 78 );
                leftTableLayoutPanel.RowStyles[1] = new RowStyle( SizeType.Absolute, 131 );
                leftTableLayoutPanel.RowStyles[2] = new RowStyle( SizeType.Percent, 100 );
                videoSourceTableLayoutPanel.RowStyles[0] = new RowStyle( SizeType.Absolute, 27 );
                videoSourceTableLayoutPanel.RowStyles[1] = new RowStyle( SizeType.Absolute, 26 );
                mainTableLayoutPanel.RowStyles[0] = new RowStyle( SizeType.Absolute, 201 );
                mainTableLayoutPanel.RowStyles[1] = new RowStyle( SizeType.Absolute, 201 );
                mainTableLayoutPanel.RowStyles[2] = new RowStyle( SizeType.Percent, 100 );
            }
        }

        /// <summary>
        /// Fills the source list first, then registers converters with TypeDescriptor for the whole
        /// process. Vector properties become editable in the property grid, and camera parameter
        /// objects expand into sub-properties.
        /// </summary>
        private void RendererForm_Load( object sender, EventArgs eventArgs ) {
            PopulateVideoSourceComboBox();

            // Registers type converters for OpenTK vector and camera parameter properties.
            TypeDescriptor.AddAttributes( typeof( Vector2 ), new TypeConverterAttribute( typeof( VectorConverter ) ) );
            TypeDescriptor.AddAttributes( typeof( Vector3 ), new TypeConverterAttribute( typeof( VectorConverter ) ) );
            TypeDescriptor.AddAttributes( typeof( Vector4 ), new TypeConverterAttribute( typeof( VectorConverter ) ) );
            TypeDescriptor.AddAttributes( typeof( ExtrinsicParameters ), new TypeConverterAttribute( typeof( ExpandableObjectConverter ) ) );
            TypeDescriptor.AddAttributes( typeof( IntrinsicParameters ), new TypeConverterAttribute( typeof( ExpandableObjectConverter ) ) );
        }

        #region Video Source

        /// <summary>
        /// Rebuilds the list from scratch on each call. With no data directory or no recordings, a
        /// placeholder string is added and selected, and the combo box and Start are disabled, so
        /// Start can never see a non-InputVideo item.
        /// </summary>
        private void PopulateVideoSourceComboBox() {
            videoSourceComboBox.Items.Clear();

            DirectoryInfo dataDir = ConfigReader.FindDataDirectory( "." );

            if( dataDir != null ) {
                DirectoryInfo inputDir = new DirectoryInfo( Path.Combine( dataDir.FullName, "input" ) );
                RecursivelyFindInputVideos( inputDir );
            }

            if( videoSourceComboBox.Items.Count == 0 ) {
                videoSourceComboBox.Items.Add( "No videos found." );
                videoSourceComboBox.SelectedIndex = 0;
                videoSourceComboBox.Enabled = false;
                startVideoButton.Enabled = false;
            } else {
                // Setting SelectedIndex raises SelectedIndexChanged, which enables the options
                // from the first video's DataFound and CacheFound.
                videoSourceComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Depth-first walk: every directory holding a _config.ini becomes one InputVideo, and its
        /// subdirectories are still searched, so nested recordings are listed too, in
        /// GetDirectories order.
        /// </summary>
        private void RecursivelyFindInputVideos( DirectoryInfo dataDir ) {
            // A data folder without input/ (e.g. one the recorder made) lists nothing.
            if( dataDir == null || !dataDir.Exists ) return;

            FileInfo configFile = new FileInfo( Path.Combine( dataDir.FullName, "_config.ini" ) );
            
            if( configFile.Exists ) {
                videoSourceComboBox.Items.Add( new InputVideo( configFile ) );
            }
            
            foreach( DirectoryInfo subDir in dataDir.GetDirectories() ) {
                RecursivelyFindInputVideos( subDir );
            }
        }

        /// <summary>
        /// Switch whose SelectedOutput picks the active style; while it is null, the style buttons
        /// change nothing and the Style stage button never ends up checked.
        /// </summary>
        public SwitchFilter StyleSelector { get; set; }

        #endregion

        #region Stage and style buttons

        /// <summary>
        /// Each style button passes an output index that must agree with ConvertStyleToType; for
        /// example, mesh passes 0, which maps to MeshRenderer.
        /// </summary>
        private void meshRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( meshRadioButton.Checked ) SelectStyleNode( 0 );
        }

        private void debugRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( debugRadioButton.Checked ) SelectStyleNode( 1 );
        }

        private void abstractionRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( abstractionRadioButton.Checked ) SelectStyleNode( 2 );
        }

        private void relightingRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( relightingRadioButton.Checked ) SelectStyleNode( 3 );
        }

        private void hatchingRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( hatchingRadioButton.Checked ) SelectStyleNode( 5 );
        }

        private void backgroundRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( backgroundRadioButton.Checked ) SelectStyleNode( 7 );
        }

        private void stereoRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( stereoRadioButton.Checked ) SelectStyleNode( 8 );
        }

        private void alignmentRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( alignmentRadioButton.Checked ) SelectFirstMatchingNode( typeof( ReprojectionNode ) );
        }

        private void fillInRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( fillInRadioButton.Checked ) SelectFirstMatchingNode( typeof( MultiResolutionFillIn ) );
        }

        private void filterRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( filterRadioButton.Checked ) SelectFirstMatchingNode( typeof( SpatioTemporalFilter ) );
        }

        private void styleRadioButton_CheckedChanged( object sender, EventArgs e ) {
            if( styleRadioButton.Checked ) SelectStyleNode();
        }

        /// <summary>
        /// Looks up the node type for the switch's current output and selects the first listed node
        /// of that type. It returns silently when StyleSelector is null, the index has no mapping,
        /// or no node of the type is listed.
        /// </summary>
        public void SelectStyleNode() {
            if( StyleSelector == null ) return;
            Type type = ConvertStyleToType( StyleSelector.SelectedOutput );
            if( type == null ) return;
            SelectFirstMatchingNode( type );
        }

        /// <summary>
        /// Writes the index into the switch first, so that the lookup and UpdateStageButtons read
        /// the new value; hatching, for example, sets 5, giving HatchingFilter.
        /// </summary>
        private void SelectStyleNode( int style ) {
            if( StyleSelector != null ) StyleSelector.SelectedOutput = style;
            SelectStyleNode();
        }

        /// <summary>
        /// Indices outside 0–8 give null; 4 and 6 have types but no button, so they are reached
        /// only if SelectedOutput is set elsewhere.
        /// </summary>
        private Type ConvertStyleToType( int style ) {
            switch( style ) {
                case 0: return typeof( MeshRenderer );
                case 1: return typeof( ToneRendererNode );
                case 2: return typeof( AbstractedLinesFilter );
                case 3: return typeof( Relighter );
                case 4: return typeof( XToonShader );
                case 5: return typeof( HatchingFilter );
                case 6: return typeof( WinnemoellerAbstraction );
                case 7: return typeof( BackgroundSubtraction );
                case 8: return typeof( StereoWarper );
                default: return null;
            }
        }

        /// <summary>
        /// Matches on exact runtime type, so subclasses are not picked. UpdateStageButtons is also
        /// called directly because re-selecting the item that is already selected raises no
        /// SelectedIndexChanged.
        /// </summary>
        private void SelectFirstMatchingNode( Type type ) {
            foreach( object node in nodeComboBox.Items ) {
                if( node.GetType().Equals( type ) ) {
                    nodeComboBox.SelectedItem = node;
                    UpdateStageButtons( type );
                    return;
                }
            }
        }

        /// <summary>
        /// Setting a button to true raises its CheckedChanged, which selects the same node again.
        /// Since nothing then changes, no further events fire and the nested calls end.
        /// </summary>
        private void UpdateStageButtons( Type type ) {
            alignmentRadioButton.Checked = type == typeof( ReprojectionNode );
            fillInRadioButton.Checked = type == typeof( MultiResolutionFillIn );
            filterRadioButton.Checked = type == typeof( SpatioTemporalFilter );
            // Checked only when the node's type equals the type of the style the switch currently
            // outputs.
            styleRadioButton.Checked = StyleSelector != null && type == ConvertStyleToType( StyleSelector.SelectedOutput );
        }

        #endregion

        #region Video Control

        /// <summary>
        /// A disabled checkbox counts as unchecked in the snapshot, so options the current state
        /// forbids are never passed on. Start is only enabled while an InputVideo is selected.
        /// </summary>
        private void startVideoButton_Click( object sender, EventArgs e ) {
            InputVideo video = videoSourceComboBox.SelectedItem as InputVideo;

            RendererSettings settings = new RendererSettings( video.Config ) {
                Loop = loopCheckBox.Enabled && loopCheckBox.Checked,
                ToCache = toCacheCheckBox.Enabled && toCacheCheckBox.Checked,
                FromCache = fromCacheCheckBox.Enabled && fromCacheCheckBox.Checked,
                SaveRenderings = saveRenderingsCheckBox.Enabled && saveRenderingsCheckBox.Checked,
                DisplayRenderings = displayRenderingsCheckBox.Enabled && displayRenderingsCheckBox.Checked,
                DisplayDebugOutputs = displayDebugOutputsCheckBox.Enabled && displayDebugOutputsCheckBox.Checked,
            };

            videoSourceComboBox.Enabled = false;
            loopCheckBox.Enabled = false;
            startVideoButton.Enabled = false;
            toCacheCheckBox.Enabled = false;
            fromCacheCheckBox.Enabled = false;
            saveRenderingsCheckBox.Enabled = false;
            displayRenderingsCheckBox.Enabled = false;
            displayDebugOutputsCheckBox.Enabled = false;
            alignmentRadioButton.Enabled = !settings.FromCache;
            fillInRadioButton.Enabled = !settings.FromCache;
            filterRadioButton.Enabled = !settings.FromCache;
            stopVideoButton.Enabled = true;

            // Each run starts on the abstraction style; if that button is already checked, no
            // CheckedChanged fires.
            abstractionRadioButton.Checked = true;

            // Suspending layout lets all the visibility changes apply in a single layout pass.
            mainTableLayoutPanel.SuspendLayout();
            settingsGroupBox.Visible = true;
            inputVideoAndDepthGroupBox.Visible = settings.DisplayDebugOutputs;
            alignedAndCroppedGroupBox.Visible = settings.DisplayDebugOutputs;
            filteredDepthGroupBox.Visible = settings.DisplayDebugOutputs;
            renderingOutputGroupBox.Visible = settings.DisplayRenderings;
            mainTableLayoutPanel.ResumeLayout();

            // The pipeline runs on its own thread, so the form keeps handling events; StartVideo
            // blocks that thread until RendererProgram.Start returns.
            new Thread( () => { StartVideo( settings ); } ).Start();
        }

        /// <summary>
        /// Stopping the scheduler happens off the UI thread; StopVideo hands the control updates
        /// back through BeginInvoke.
        /// </summary>
        private void stopVideoButton_Click( object sender, EventArgs e ) {
            new Thread( StopVideo ).Start();
        }

        /// <summary>
        /// If initialisation throws, the error is shown from this worker thread and the application
        /// exits. After a normal return, the UI is reset, but only while the form still exists and
        /// is not being disposed.
        /// </summary>
        private void StartVideo( RendererSettings settings ) {
            try {
                // May throw various exceptions during initialization.
                RendererProgram.Start( this, settings );
            } catch( Exception exception ) {
                MessageBox.Show(
                    string.Format( "{0}: {1}\n\n{2}\n\n(RendererForm.StartVideo)", exception.GetType().Name, exception.Message, exception ),
                    string.Format( "Error: {0}", exception.GetType() ),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                Application.Exit();
                return;
            }

            // May throw various exceptions when stopping the scheduler and including
            // nodes and filters with unmanaged resources.
            if( Created && !Disposing ) StopVideo();
        }

        /// <summary>
        /// Held by StopVideo's teardown, which the Stop button's thread and the run's thread can
        /// reach at the same time.
        /// </summary>
        private readonly object stopLock = new object();

        /// <summary>
        /// Can run twice, once from the Stop button and once after Start returns. The lock makes
        /// the second wait for the first, whose teardown the null checks then skip, while the UI
        /// reset runs again.
        /// </summary>
        private void StopVideo() {
            lock( stopLock ) {
                if( RendererProgram.scheduler != null ) RendererProgram.scheduler.Stop();
                if( RendererProgram.topology != null ) RendererProgram.topology.Clear();
                RendererProgram.scheduler = null;
                RendererProgram.topology = null;
            }

            // The teardown runs on a worker thread, so control changes are queued onto the UI
            // thread; this needs the form's handle to exist.
            BeginInvoke( new Action( () => {
                nodeComboBox.SelectedItem = null;

                stopVideoButton.Enabled = false;

                mainTableLayoutPanel.SuspendLayout();
                settingsGroupBox.Visible = false;
                inputVideoAndDepthGroupBox.Visible = false;
                alignedAndCroppedGroupBox.Visible = false;
                filteredDepthGroupBox.Visible = false;
                renderingOutputGroupBox.Visible = false;
                mainTableLayoutPanel.ResumeLayout();

                videoSourceComboBox.Enabled = true;
                loopCheckBox.Enabled = !toCacheCheckBox.Checked && !saveRenderingsCheckBox.Checked;
                startVideoButton.Enabled = true;
                // To-cache and from-cache exclude each other, and debug outputs stay off while
                // reading from cache, matching the CheckedChanged handlers below.
                fromCacheCheckBox.Enabled = !toCacheCheckBox.Checked;
                toCacheCheckBox.Enabled = !( fromCacheCheckBox.Enabled && fromCacheCheckBox.Checked );
                saveRenderingsCheckBox.Enabled = true;
                displayRenderingsCheckBox.Enabled = true;
                displayDebugOutputsCheckBox.Enabled = !( fromCacheCheckBox.Enabled && fromCacheCheckBox.Checked );
            } ) );
        }

        /// <summary>
        /// Returns early for the placeholder string. From-cache depends on CacheFound; every other
        /// option depends on DataFound. A checked option keeps the others that it excludes
        /// disabled, as in the CheckedChanged handlers below.
        /// </summary>
        private void videoSourceComboBox_SelectedIndexChanged( object sender, EventArgs e ) {
            InputVideo video = videoSourceComboBox.SelectedItem as InputVideo;
            if( video == null ) return;

            loopCheckBox.Enabled = video.DataFound && !toCacheCheckBox.Checked && !saveRenderingsCheckBox.Checked;
            startVideoButton.Enabled = video.DataFound;
            fromCacheCheckBox.Enabled = video.CacheFound && !toCacheCheckBox.Checked;
            toCacheCheckBox.Enabled = video.DataFound && !( fromCacheCheckBox.Enabled && fromCacheCheckBox.Checked );
            saveRenderingsCheckBox.Enabled = video.DataFound;
            displayRenderingsCheckBox.Enabled = video.DataFound;
            displayDebugOutputsCheckBox.Enabled = video.DataFound && !( fromCacheCheckBox.Enabled && fromCacheCheckBox.Checked );
        }

        /// <summary>
        /// Saving to cache disables loop and reading from cache.
        /// </summary>
        private void toCacheCheckBox_CheckedChanged( object sender, EventArgs e ) {
            loopCheckBox.Enabled = !toCacheCheckBox.Checked;
            fromCacheCheckBox.Enabled = !toCacheCheckBox.Checked;
        }

        /// <summary>
        /// Reading from cache disables debug outputs and saving to cache.
        /// </summary>
        private void fromCacheCheckBox_CheckedChanged( object sender, EventArgs e ) {
            displayDebugOutputsCheckBox.Enabled = !fromCacheCheckBox.Checked;
            toCacheCheckBox.Enabled = !fromCacheCheckBox.Checked;
        }

        private void saveRenderingsCheckBox_CheckedChanged( object sender, EventArgs e ) {
            loopCheckBox.Enabled = !saveRenderingsCheckBox.Checked;
        }

        #endregion

        #region Filter/Node Settings

        /// <summary>
        /// The grid edits the selected node object directly; when StopVideo sets the selection to
        /// null, the grid is cleared and the stage buttons are left unchanged.
        /// </summary>
        private void nodeComboBox_SelectedIndexChanged( object sender, EventArgs e ) {
            nodePropertyGrid.SelectedObject = nodeComboBox.SelectedItem;
            if( nodeComboBox.SelectedItem != null ) UpdateStageButtons( nodeComboBox.SelectedItem.GetType() );
        }

        /// <summary>
        /// Reset is offered only for a selected property row whose descriptor reports that its
        /// value can be reset on the selected node.
        /// </summary>
        private void contextMenu_Opening( object sender, CancelEventArgs e ) {
            GridItem item = nodePropertyGrid.SelectedGridItem;
            resetItem.Enabled = item != null && item.PropertyDescriptor != null && item.PropertyDescriptor.CanResetValue( nodePropertyGrid.SelectedObject );
        }

        /// <summary>
        /// Relies on Opening having disabled this item when no resettable row is selected; Refresh
        /// redraws the restored value.
        /// </summary>
        private void resetItem_Click( object sender, EventArgs e ) {
            nodePropertyGrid.SelectedGridItem.PropertyDescriptor.ResetValue( nodePropertyGrid.SelectedObject );
            nodePropertyGrid.Refresh();
        }

        private void videoControl_DoubleClick( object sender, EventArgs e ) {
            SelectVideoDisplay( sender );
        }

        /// <summary>
        /// Double-clicking a video control selects the VideoDisplay node bound to it; the loop does
        /// not stop at a match, so the last matching node wins.
        /// </summary>
        private void SelectVideoDisplay( object videoControl ) {
            foreach( object node in nodeComboBox.Items ) {
                VideoDisplay display = node as VideoDisplay;
                if( display != null && display.VideoControl.Equals( videoControl ) ) {
                    nodeComboBox.SelectedItem = display;
                }
            }
        }

        #endregion
    }
}
