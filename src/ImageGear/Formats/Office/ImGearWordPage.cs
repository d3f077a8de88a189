/*
 * Presents one page of a WPF flow document (a Word file) as an ImageGear vector page that can be
 * drawn on screen, drawn to a GDI+ surface, copied into a raw raster or rasterized into a new
 * 24-bit page. AttachDocument sizes a placeholder DIB at 96 DPI and allows the page to load; the
 * WPF DocumentPage itself is fetched lazily by PageContent on the document's dispatcher thread the
 * first time rendering needs it. Every rendering path wraps that page's Visual in a clipped
 * Rectangle through ConvertWordRegionToUIElement, applies orientation and offset transforms, and
 * either hands the element to WPF or renders it into a bitmap whose pixels are copied row by row.
 * Release clears all per-document state and raises PageDestroyed.
 */
namespace ImageGear.Formats.Office
{
    using ImageGear.Core;
    using ImageGear.Display;
    using App.Shapes;
    using StringLookup;
  using System;

  // CLASS ************************************************
  // Class representing a page in Microsoft Word file
  public class ImGearWordPage : ImGearVectorPage
  // CLASS ************************************************
  {

    /// <summary>
    /// Raised at the end of Release with the page as sender and null event arguments.
    /// </summary>
    public event EventHandler PageDestroyed;

    // Document that owns this page
    private ImGearWordDocument m_imGearWordDocument = null;
    /// <summary>
    /// The paginated WPF page; null until PageContent fetches it from the document's paginator, and
    /// null again after Release.
    /// </summary>
    private System.Windows.Documents.DocumentPage m_documentPage;
    /// <summary>
    /// Zero-based index passed to DocumentPaginator.GetPage; reset to -1 on Release.
    /// </summary>
    private int m_pageNumber = -1;
    /// <summary>
    /// While true, PageContent refuses to load and returns false; AttachDocument sets it to false,
    /// and Release sets it back to true.
    /// </summary>
    private bool m_bPageAvailable = true;
    /// <summary>
    /// Device-independent units per inch in WPF; used to turn a requested DPI into a scale factor
    /// against the 96 DPI DIB.
    /// </summary>
    private readonly int WpfDpi = 96;

    // CONSTR ---------------------------------------
    internal ImGearWordPage
    // ----------------------------------------------------
    (
    System.Windows.Documents.DocumentPage a_documentPage,
    int a_nPageNumber
    ) {
      m_documentPage = a_documentPage;
      m_pageNumber = a_nPageNumber;
    }
    // END CONSTR ---------------------------------------

    [System.Runtime.CompilerServices.SpecialName]
    override internal PageKind GetKind() {
      return PageKind.WORD_PAGE;
    }

    // METHOD *****************************************
    // Make a copy of this page.
    public override ImGearPage Clone()
    // ------------------------------------------------
    {
      // Word pages cannot be cloned, so the request is reported as INVALID_OPERATION.
      ImGearException.ThrowError
        (ImGearErrorCodes.INVALID_OPERATION, StringTable.GetMessage( 1420355961 ));
      return null;
    }
    // END METHOD *************************************


    // METHOD *****************************************
    // Make a copy of this page as raster image.
    public override ImGearRasterPage Rasterize()
    // ------------------------------------------------
    {
      System.Windows.Documents.FlowDocument doc = ( ( ImGearWordDocument )Document ).GetDocument();
      if( !doc.Dispatcher.CheckAccess() )
      {
        // Re-runs this same method on the dispatcher thread and returns its result, because the
        // flow document's visuals may only be touched there.
        return DispatcherExtensions.InvokeSafe(
                                          doc.Dispatcher,
                                          true,
                                          System.Windows.Threading.DispatcherPriority.Normal,
                                          new Func<ImGearRasterPage>( Rasterize )
                                          ) as ImGearRasterPage;
      }

      // Rasterizing without a resolution delegates to the presentation display's export instead of
      // RasterizeCore.
      ImGearPresentationPageDisplay presentationPageDisplay = new ImGearPresentationPageDisplay( this );
      return presentationPageDisplay.Export();

    }
    // END METHOD *************************************



    // METHOD *****************************************
    // Make a copy of this page as raster image.
    public ImGearRasterPage Rasterize
    // ----------------------------------------------------
    ( double resolutionX, double resolutionY        // [in]
    )
    // ---------------------------------------------------
    {
      // Scale factor against the 96 DPI placeholder DIB, e.g. 300 DPI gives 300 / 96 = 3.125, so
      // an 816-pixel-wide DIB becomes (int)(816 * 3.125) = 2550 pixels.
      double cx = resolutionX / WpfDpi;
      double cy = resolutionY / WpfDpi;

      ImGearSize sizeNew = new ImGearSize();
      sizeNew.cX = ( int )( DIB.Width * cx );
      sizeNew.cY = ( int )( DIB.Height * cy );

      // A zero offset together with the full scaled size rasterizes the whole page.
      return RasterizeCore( new ImGearDoublePoint( 0.0, 0.0 ), sizeNew, resolutionX, resolutionY );
      
    }
    // END METHOD *************************************



    // METHOD *****************************************
    // Make a copy of this page as raster image.
    internal ImGearRasterPage RasterizeCore
    // ----------------------------------------------------
    ( ImGearDoublePoint pointOffset,                // [in]
      ImGearSize    sizeDest,               // [in] width and height of area to convert
      double dResolutionX,                  // [in]
      double dResolutionY                   // [in]
    )
    // ---------------------------------------------------
    {

      // Both target dimensions must be positive; zero or negative sizes are rejected as
      // INVALID_ARG before anything is allocated.
      if( sizeDest.cX <= 0 || sizeDest.cY <= 0 )
      {
          ImGearException.ThrowError( ImGearErrorCodes.INVALID_ARG, StringDecoder.DecodeString( 1420355953 ) );
      }

      if( dResolutionX <= 0.0 || dResolutionY <= 0.0 )
      {
          ImGearException.ThrowError( ImGearErrorCodes.INVALID_ARG, StringDecoder.DecodeString( 1420355918 ) );
      }

      // Same 96 DPI scaling as the public overload, applied here to size the full page at the
      // requested resolution.
      double resizeCoeffX = dResolutionX / WpfDpi;
      double resizeCoeffY = dResolutionY / WpfDpi;

      // The render item is built over the whole scaled page, while LD below selects only the
      // requested window inside it.
      ImGearRectangle rectOrig = new ImGearRectangle( 0, 0, ( int )( DIB.Width * resizeCoeffX ), ( int )( DIB.Height * resizeCoeffY ) );

      // TOP orientation appears in none of the GetTransformGroup cases, so the page is drawn
      // without reflection or rotation.
      WpfRenderItem draw = new WpfRenderItem( ( IPageTarget )null, rectOrig, ImGearOrientationModes.TOP );

      // Bit depth 24 matches the 8, 8, 8 sample layout of the page created below.
      draw.SetScaleSettings( new ImGearNativeDisplayScaleSettings() );
      ( ( IPageBounds )draw ).SetBitsPerPixel( 24 );

      ( ( IPageBounds )draw ).GetLD().Left = ( int )pointOffset.X;
      ( ( IPageBounds )draw ).GetLD().Top = ( int )pointOffset.Y;
      ( ( IPageBounds )draw ).GetLD().Right = ( int )pointOffset.X + sizeDest.cX - 1;
      ( ( IPageBounds )draw ).GetLD().Bottom = ( int )pointOffset.Y + sizeDest.cY - 1;

      // new image
      ImGearRasterPage pNewPage = new ImGearRasterPage( sizeDest.cX, sizeDest.cY, new ImGearColorSpace( ImGearColorSpaceIDs.AUTO_DETECT ), new int[ 3 ] { 8, 8, 8 }, true );

      // Only the overlap of the requested window (LD) and the visible area (VA) is drawn; if they
      // do not overlap, the blank new page is returned as is.
      ImGearRectangle visibleImageRect = new ImGearRectangle( ( ( IPageBounds )draw ).GetLD() );
      visibleImageRect.Intersect( ( ( IPageBounds )draw ).GetVA() );

      if( visibleImageRect.Width == 0 ||
          visibleImageRect.Height == 0 )
      {
        return pNewPage;
      }

      ( ( IPageBounds )draw ).SetImage( ( byte[] )pNewPage.DIB.GetImage().Content ); // draw on the image
      ( ( IPageBounds )draw ).SetImagePosition( pNewPage.DIB.GetImage().Offset );

      // Resolution is stored as a fraction, e.g. 72.5 DPI gives denominator 10 and numerator
      // (int)(72.5 * 10) = 725, while 300 DPI gives 300 over 1.
      int nImageResolutionXDenominator = GetResolutionDenominator( dResolutionX );
      int nImageResolutionYDenominator = GetResolutionDenominator( dResolutionY );

      pNewPage.DIB.ImageResolution = new ImGearResolution( ( int )( dResolutionX * nImageResolutionXDenominator ),
        nImageResolutionXDenominator,
        ( int )( dResolutionY * nImageResolutionYDenominator ),
        nImageResolutionYDenominator,
        ImGearResolutionUnits.PIXELS_PER_INCH );

      // The WPF page is loaded lazily; if it cannot be loaded, null is returned rather than the
      // blank page.
      if( null == m_documentPage && !PageContent() )
      {
        return null;
      }

      // Renders the cropped region into a WPF bitmap on the dispatcher thread, then copies it into
      // the new page's rows.
      WpfPageBitmap resamplingTransform = ConvertWordRegionToRGBA( draw );
      CopyPixels( pNewPage, resamplingTransform );

      return pNewPage;
    }
    // END METHOD *************************************

    private static System.Windows.Size ConvertSize( ImGearOrientationModes a_orientation, System.Windows.Size a_sizeElement )
    {
      // Sideways orientations swap width and height, so a 816 x 1056 page becomes 1056 x 816
      // before the rotation transform is built.
      switch( a_orientation ){
        case ImGearOrientationModes.LEFT:
        case ImGearOrientationModes.RIGHT:
        case ImGearOrientationModes.LEFT_TOP_SIDE:
        case ImGearOrientationModes.RIGHT_TOP_SIDE:
          return new System.Windows.Size( a_sizeElement.Height, a_sizeElement.Width );
      };
      return a_sizeElement;
    }

    /// <summary>
    /// Builds reflections first and then rotation; each step adds a translation that moves the
    /// content back into the positive quadrant starting at (0, 0).
    /// </summary>
    private static System.Windows.Media.TransformGroup GetTransformGroup( bool a_reflectHor, bool a_reflectVert, double a_rotation, double a_sourceSizeX, double a_sourceSizeY )
    {
      // Only a remainder of exactly 90, 180 or 270 rotates; any other value, including negative
      // remainders such as -90, adds no rotation.
      double rotCorr = a_rotation % 360.0;
      System.Windows.Media.TransformGroup transformVertical = new System.Windows.Media.TransformGroup();
      // Reflect horizontally
      if( a_reflectHor )
      {
        // Scaling by -1 maps x from [0, width] to [-width, 0], so the following translation by the
        // source width brings it back.
        transformVertical.Children.Add( new System.Windows.Media.ScaleTransform( -1, 1 ) );
        transformVertical.Children.Add( new System.Windows.Media.TranslateTransform( a_sourceSizeX, 0 ) );
      }
      // Reflect vertically
      if( a_reflectVert )
      {
        transformVertical.Children.Add( new System.Windows.Media.ScaleTransform( 1, -1 ) );
        transformVertical.Children.Add( new System.Windows.Media.TranslateTransform( 0, a_sourceSizeY ) );
      }
      if( rotCorr == 90 )
      {
          // A 90-degree rotation about the origin moves the content to negative x, spanning the
          // source height, so it is shifted right by that height.
          transformVertical.Children.Add( new System.Windows.Media.RotateTransform( 90.0 ) );
          // Vertical shift
          transformVertical.Children.Add( new System.Windows.Media.TranslateTransform( a_sourceSizeY, 0 ) );
      }
      else if( rotCorr == 180 )
      {
          // The 180-degree turn is made about the centre, so it needs no extra translation.
          transformVertical.Children.Add( new System.Windows.Media.RotateTransform( 180, a_sourceSizeX / 2, a_sourceSizeY / 2 ) );
      }
      else if( rotCorr == 270 )
      {
          // A 270-degree rotation moves the content to negative y, spanning the source width, so
          // it is shifted down by that width.
          transformVertical.Children.Add( new System.Windows.Media.RotateTransform( 270.0 ) );
          // Horizontal shift
          transformVertical.Children.Add( new System.Windows.Media.TranslateTransform( 0, a_sourceSizeX ) );
      }
      return transformVertical;
    }
    /// <summary>
    /// Maps each orientation mode to a combination of reflections and a rotation; modes not listed,
    /// such as TOP, get an empty transform group.
    /// </summary>
    private static System.Windows.Media.TransformGroup GetTransformGroup( ImGearOrientationModes a_orientationMode, System.Windows.Size a_sizeElement  )
    {
      bool isReflectHor = false;
      bool isReflectVert = false;
      double rotCorr = 0;

      switch( a_orientationMode )
      {
        case ImGearOrientationModes.LEFT:
          rotCorr = 90;
          break;
        case ImGearOrientationModes.TOP_REFLECTED:
          isReflectHor = true;
          break;
        case ImGearOrientationModes.RIGHT:
          rotCorr = 270;
          break;
        // BOTTOM is expressed as a reflection on both axes, which gives the same image as a
        // 180-degree turn.
        case ImGearOrientationModes.BOTTOM:
          isReflectHor = true;
          isReflectVert = true;
          break;
        case ImGearOrientationModes.RIGHT_TOP_SIDE:
          isReflectHor = true;
          rotCorr = 90;
          break;
        case ImGearOrientationModes.LEFT_TOP_SIDE:
          isReflectHor = true;
          rotCorr = 270;
          break;
        case ImGearOrientationModes.BOTTOM_REFLECTED:
          isReflectVert = true;
          break;
      }
      return GetTransformGroup( isReflectHor, isReflectVert, rotCorr, a_sizeElement.Width, a_sizeElement.Height );

    }

    /// <summary>
    /// Copies the rendered bitmap into a 24-bit ImGear page one row at a time, reading 4 bytes per
    /// pixel and writing 3.
    /// </summary>
    private static void CopyPixels( ImGearRasterPage a_newImGearPage, WpfPageBitmap a_resamplingTransform )
    {

      int nWidth = a_resamplingTransform.GetBitmap().PixelWidth;
      int nHeight = a_resamplingTransform.GetBitmap().PixelHeight;

      Byte[] bits = new Byte[ nWidth * ( int )4 ];// Store 4 bytes per pixel

      // A one-pixel-high source rectangle, moved down one row per iteration, so only a single row
      // buffer is needed.
      System.Windows.Int32Rect rect = new System.Windows.Int32Rect( 0, 0, nWidth, ( int )1 );

      for( int rowIndex = 0; rowIndex < nHeight; rowIndex++ )
      {

        // Each destination row is fetched separately because the page exposes rows through an
        // array and an offset rather than one flat buffer.
        ImGearArrayRef resArray = a_newImGearPage.DIB.GetRaster( rowIndex );
        Byte[] raster = ( Byte[] )resArray.Content;
        int rasterOffset = resArray.Offset;
        a_resamplingTransform.GetBitmap().CopyPixels( rect, bits, nWidth * 4, 0 );

        for( int j = 0; j < nWidth; j++ )
        {
          // The first three source bytes are written in reverse order and the fourth byte is
          // dropped.
          raster[ rasterOffset + j * 3 + 2 ] = bits[ j * 4 ];
          raster[ rasterOffset + j * 3 + 1 ] = bits[ j * 4 + 1 ];
          raster[ rasterOffset + j * 3 ] = bits[ j * 4 + 2 ];
        }

        rect.Y = rect.Y + 1;
      }
    }


    /// <summary>
    /// Finds the smallest power of ten, up to 10^19, that makes the resolution a whole number
    /// within 0.0001, e.g. 96 gives 1, 72.5 gives 10 and 150.25 gives 100.
    /// </summary>
    private int GetResolutionDenominator( double a_dResolution )
    {
      double k = 1d;
      int count = 20;
      double arisk = 0.0001;

      int i = 0;
      for( ; i < count; i++ )
      {
        if( ( a_dResolution * k - Math.Floor( a_dResolution * k ) ) < arisk )
          break;
        k *= 10;
      }

      // A resolution with no short decimal form, e.g. 1/3 DPI, uses up all 20 tries and is
      // reported as a WORD_RESOLUTION error.
      if( i >= count )
      {
        ImGearException.ThrowError( ImGearErrorCodes.WORD_RESOLUTION, StringTable.GetMessage( 1420355959 ), 72, ( int )a_dResolution );
      }

      return ( int )k;

    }



    /// <summary>
    /// Renders the LD and VA overlap of the full page into a new bitmap, marshalling to the
    /// document's dispatcher thread when called from another thread.
    /// </summary>
    private WpfPageBitmap ConvertWordRegionToRGBA( 
      RenderItem drawParams
    )
    {
      WpfPageBitmap wordScaleTransform = null;
      System.Windows.Documents.FlowDocument doc = ( ( ImGearWordDocument )Document ).GetDocument();
      if( !doc.Dispatcher.CheckAccess() )
      {
        return DispatcherExtensions.InvokeSafe(
          doc.Dispatcher,
          true,
          System.Windows.Threading.DispatcherPriority.Normal,
          new Func<WpfPageBitmap>(
                delegate() { return ConvertWordRegionToRGBA( drawParams ); }
                )
        ) as WpfPageBitmap;
      }

      // With isVisual false the element is full page size and carries the orientation
      // TransformGroup, which the casts below rely on.
      System.Windows.UIElement element = ConvertWordRegionToUIElement( drawParams, false );

      // When the window starts to the right of the visible area's left edge, the page is shifted
      // left, e.g. VA.Left 0 and LD.Left 100 add a -100 translation, so column 100 lands at x = 0.
      if( drawParams.GetVA().Left < drawParams.GetLD().Left )
      {
        System.Windows.Media.TransformGroup transformGroupReplacement = ( System.Windows.Media.TransformGroup )element.RenderTransform;
        transformGroupReplacement.Children.Add( new System.Windows.Media.TranslateTransform( drawParams.GetVA().Left - drawParams.GetLD().Left, 0 ) );
      }

      if( drawParams.GetVA().Top < drawParams.GetLD().Top )
      {
        System.Windows.Media.TransformGroup transformGroupReplacement = ( System.Windows.Media.TransformGroup )element.RenderTransform;
        transformGroupReplacement.Children.Add( new System.Windows.Media.TranslateTransform( 0, drawParams.GetVA().Top - drawParams.GetLD().Top ) );
      }

      // Crop the region
      ImGearRectangle imagePasteRect = new ImGearRectangle( drawParams.GetLD() );
      imagePasteRect.Intersect( drawParams.GetVA() );
      // The bitmap is only as large as the overlap, so anything outside it is cut off when the
      // element is drawn.
      wordScaleTransform = new WpfPageBitmap( imagePasteRect.Width, imagePasteRect.Height );

      wordScaleTransform.Draw( element, null );

      // Freezing the bitmap lets callers on other threads read its pixels after the dispatcher
      // call returns.
      wordScaleTransform.GetBitmap().Freeze();

      return wordScaleTransform;

    }

    /// <summary>
    /// Draws the rendered region either to the render item's graphics device or straight into its
    /// raw raster buffer.
    /// </summary>
    private void CopyPixels( RenderItem a_drawParams, bool a_useGraphics )
    {
      WpfPageBitmap wordScaleTransform = ConvertWordRegionToRGBA( a_drawParams );
      int nWidth = wordScaleTransform.GetBitmap().PixelWidth;
      int nHeight = wordScaleTransform.GetBitmap().PixelHeight;

      if( a_useGraphics )
      {
        // The device resolution is given in pixels per metre; dividing by 39.37 turns it into
        // pixels per inch, rounded. For example, a ppmX of 3780 gives 96.
        int iResXNum = ( int )( a_drawParams.GetGraphics().ppmX / 39.37 + 0.5 );
        int iResYNum = ( int )( a_drawParams.GetGraphics().ppmY / 39.37 + 0.5 );

        // The whole bitmap is read at once with a stride of 4 bytes per pixel, matching the 32-bit
        // GDI+ bitmap it is copied into.
        byte[] bitsPix = new byte[ nWidth * 4 * nHeight ];
        wordScaleTransform.GetBitmap().CopyPixels( bitsPix, nWidth * 4, 0 );

        using( System.Drawing.Bitmap imageToPaste = new System.Drawing.Bitmap( nWidth, nHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb ) )
        {
          System.Drawing.Imaging.BitmapData imageBits = imageToPaste.LockBits( new System.Drawing.Rectangle( 0, 0, nWidth, nHeight ),
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb );
          System.Runtime.InteropServices.Marshal.Copy( bitsPix, 0, imageBits.Scan0, bitsPix.Length );
          imageToPaste.UnlockBits( imageBits );
          imageToPaste.SetResolution( ( float )iResXNum, ( float )iResYNum );

          ImGearRectangle imagePasteRect = new ImGearRectangle( a_drawParams.GetLD() );
          imagePasteRect.Intersect( a_drawParams.GetVA() );
          // The bitmap is placed at the top-left corner of the LD and VA overlap, the same
          // rectangle that sized it.
          a_drawParams.GetGraphics().DrawImage( imageToPaste, imagePasteRect.Left, imagePasteRect.Top );
        }
      }
      else
      {
        byte[] raster = a_drawParams.GetImage();
        byte[] rowArray = new byte[ nWidth * 4];
        int divider = a_drawParams.GetBitsPerPixel();
        int iLineOffset = a_drawParams.GetImagePosition();
        // Rows are padded to a 32-bit boundary, e.g. 10 pixels at 24 bits give (240 + 31) & ~31 =
        // 256 bits, i.e. 32 bytes per line.
        int ImageWidthInBytes = ( nWidth * divider + 31 & ~31 ) >> 3;

        // Reading starts at the bottom source row and moves up, so the raster buffer is filled
        // bottom-up from the image position.
        System.Windows.Int32Rect rect = new System.Windows.Int32Rect( 0, nHeight - 1, nWidth, 1 );
        while( rect.Y >= 0 )
        {
          wordScaleTransform.GetBitmap().CopyPixels( rect, rowArray, nWidth * 4, 0 );
          for( int j = 0; j < nWidth; j++ )
          {
            // Here the first three bytes keep their order, unlike the static CopyPixels, which
            // reverses them.
            raster[ iLineOffset + j * 3 ] = rowArray[ j * 4 ];
            raster[ iLineOffset + j * 3 + 1 ] = rowArray[ j * 4 + 1 ];
            raster[ iLineOffset + j * 3 + 2 ] = rowArray[ j * 4 + 2 ];
          }
          iLineOffset += ImageWidthInBytes;
          rect.Y = rect.Y - 1;
        }
      }
    }

    /// <summary>
    /// Wraps the page's Visual in a Rectangle filled by a VisualBrush; with isVisual true the
    /// visible-area size is used and no orientation transform is added.
    /// </summary>
    private System.Windows.UIElement ConvertWordRegionToUIElement
        ( RenderItem a_drawParams, bool a_isVisual
        )
    {
      System.Windows.Size elementSize = a_isVisual ? new System.Windows.Size( a_drawParams.GetVA().Width, a_drawParams.GetVA().Height ) :
                                            new System.Windows.Size( m_imGearWordDocument.PageWidth, m_imGearWordDocument.PageHeight );
      // The size is swapped for sideways orientations before both the clip rectangle and the
      // transforms are built from it.
      elementSize = ConvertSize( a_drawParams.GetOrientation(), elementSize );

      System.Windows.Rect originalImageRect = new System.Windows.Rect( new System.Windows.Point( 0, 0 ), elementSize );
      System.Windows.Shapes.Rectangle image = new System.Windows.Shapes.Rectangle();
      image.Stretch = System.Windows.Media.Stretch.Fill;
      // m_documentPage must already be loaded; every caller first goes through a PageContent
      // check.
      image.Fill = new System.Windows.Media.VisualBrush( m_documentPage.Visual );
      if( !a_isVisual )
        image.RenderTransform = GetTransformGroup( a_drawParams.GetOrientation(), elementSize );

      image.Clip = new System.Windows.Media.RectangleGeometry( originalImageRect );
      image.Width = elementSize.Width;
      image.Height = elementSize.Height;
      // Measure, Arrange and UpdateLayout give the detached element a layout, so it has a size
      // when it is rendered to a bitmap.
      image.Measure( elementSize );
      image.Arrange( originalImageRect );
      image.UpdateLayout();

      return image;
    }

// PROTECT METHOD *********************************
    // Release this page.
    internal override void Release()
    // -------------------------------------------
    {
      // Base state is released first, then the page's own references, and subscribers are notified
      // last.
      base.Release();

      // Setting the flag back to true makes any later PageContent call return false, so a released
      // page cannot reload content.
      m_bPageAvailable = true;

      m_imGearWordDocument = null;
      m_documentPage = null;
      m_pageNumber = -1;

      //notify about page destroying
      if ( null != PageDestroyed ) 
        PageDestroyed(this, null);
    }

    // SET METHOD *************************************
    // Set the document this page belongs to.
    internal override void AttachDocument(ImGearDocument a_imGearDoc)
    // ----------------------------------------------------
    {
      // The document is stored before WordToDIB runs, because WordToDIB reads the page size from
      // it.
      m_imGearWordDocument = (ImGearWordDocument)a_imGearDoc;
      base.AttachDocument(a_imGearDoc);
      // Clearing the flag lets PageContent load the WPF page on the first render.
      m_bPageAvailable = false; 
      WordToDIB();
    }
    // END SET METHOD *********************************

    // END PROTECT METHOD *****************************

    internal override void SetPrintOptions( PrintOptions a_printOptions ) 
    {
      // Word pages reject print options, annotations, offsets and regions; each of these four
      // setters reports INVALID_OPERATION.
      ImGearException.ThrowError(ImGearErrorCodes.INVALID_OPERATION, StringTable.GetMessage( 1420355958 ));
    }
    internal override void SetAnnotations( AnnotationSet a_annotations ) 
    {
      ImGearException.ThrowError(ImGearErrorCodes.INVALID_OPERATION, ResourceStrings.GetString( 1420355929 ));
    }
    internal override void SetOffset( int a_nX, int a_nY ) 
    {
      ImGearException.ThrowError(ImGearErrorCodes.INVALID_OPERATION, LookupStrings.GetString( 1420355957 ));
    }
    internal override void SetRegion( int a_nLeft, int a_nTop, int a_nRight, int a_nBottom ) 
    {
      ImGearException.ThrowError(ImGearErrorCodes.INVALID_OPERATION, StringDecoder.DecodeString( 1420355919 ));
    }

    // METHOD *****************************************
    // Render this page onto the graphics device.
    internal override void Render( RenderItem drawParams )
    // ----------------------------------------------------
    {
      // Rendering is skipped silently when the page content cannot be loaded or no render item is
      // given.
      if ( null == m_documentPage && !PageContent() ) 
        return;

      if ( null == drawParams )
        return;

      // A graphics device that is not a WPF visual element is drawn through GDI+.
      if ( null != drawParams.GetGraphics() && !( drawParams.GetGraphics() is WpfVisualElement ) )
      {
        CopyPixels( drawParams, true );
        return;
      }

      WpfRenderItem wpfDraw = drawParams as WpfRenderItem;

      // WPF targets with WPF display scale settings receive a live element; all other items get
      // their raw raster filled.
      if ( null != wpfDraw && wpfDraw.GetScaleSettings() is ImGearWpfDisplayScaleSettings )
      {
        RenderToElement( drawParams );
        return;
      }

      CopyPixels( drawParams, false );
    }
    // END METHOD *************************************

    private void RenderToElement( RenderItem drawParams )
    {
      WpfRenderItem wpfDraw = ( WpfRenderItem )drawParams;
      // The element keeps the WPF visual live for the target instead of copying pixels.
      System.Windows.UIElement element = ConvertWordRegionToUIElement( drawParams, true );
      wpfDraw.SetElement( element );
    }

    #region NEW

    // METHOD *****************************************
    // Fill empty DIB
    private void WordToDIB()
    // ------------------------------------------------
    {

      // Page dimensions are rounded to the nearest pixel, e.g. 816.4 x 1056.6 gives an 816 x 1057
      // placeholder DIB.
      int width = ( int )( m_imGearWordDocument.PageWidth + 0.5 );
      int height = ( int )( m_imGearWordDocument.PageHeight + 0.5 );

      int[] bps = { 8, 8, 8 };

      // The DIB only stands in for the page's size and resolution; its pixels are not filled from
      // the document here.
      base.DIBToDIB( ImGearDIB.CreateDIBStatic( width, height, new ImGearColorSpace( ImGearColorSpaceIDs.AUTO_DETECT ),
                                           bps, false ) );
      // We are always using 96 pixel per inch resolution.
      DIB.ImageResolution.Units = ImGearResolutionUnits.PIXELS_PER_INCH;

      // 96 over 1 pixels per inch matches the scale used in both Rasterize overloads and
      // RasterizeCore.
      DIB.ImageResolution.XNumerator = WpfDpi;
      DIB.ImageResolution.XDenominator = 1;
      DIB.ImageResolution.YNumerator = WpfDpi;
      DIB.ImageResolution.YDenominator = 1;
    }
    // END METHOD *************************************

    // METHOD *****************************************
    // Load the DocumentPage of this page from the word document
    private bool PageContent()
    // ------------------------------------------------
    {
      // Returns false while the page is not marked for loading, i.e. before AttachDocument or
      // after Release.
      if( m_bPageAvailable )
        return false;

      System.Windows.Documents.FlowDocument doc = ( ( ImGearWordDocument )Document ).GetDocument();

      // check current thread - if it's not the UI thread, we invoke through the dispatcher
      if( !doc.Dispatcher.CheckAccess() )
      {
        // A null result from the dispatcher call is treated as a failed load.
        return
          ( DispatcherExtensions.InvokeSafe(
                              doc.Dispatcher,
                              true,
                              System.Windows.Threading.DispatcherPriority.Normal,
                              new Func<bool>( PageContent )
                              ) as bool? ) ?? false;
      }

      // Pagination is asked for the page at the stored index; a missing paginator leaves
      // m_documentPage unchanged and reports failure.
      System.Windows.Documents.DocumentPaginator mgPaginator = ( ( System.Windows.Documents.IDocumentPaginatorSource )doc ).DocumentPaginator;
      if( mgPaginator != null )
        m_documentPage = mgPaginator.GetPage( m_pageNumber );
      else
        return false;
      return true;
      
    }
    // END METHOD *************************************

    #endregion
  }
  // END CLASS ********************************************

}
