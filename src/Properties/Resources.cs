namespace VisualEditor.Properties
{
    /// <summary>
    /// Ресурсы программы.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// XML schema every opened screen file (.vme, root File) and settings.xml (root Settings)
        /// is validated against. It follows the writers: Save/WriteFrameworkElements and the
        /// write*Shape methods for File, SaveToSettings for Settings. All values are plain
        /// strings, because numbers are written in the current culture.
        /// </summary>
        internal const string CanvasFileXMLSchema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>

  <!-- Screen file (.vme): the canvas children in canvas order. -->
  <xs:element name='File'>
    <xs:complexType>
      <xs:sequence>
        <xs:element name='Shape' type='ShapeType' minOccurs='0' maxOccurs='unbounded' />
      </xs:sequence>
      <xs:attribute name='MainFile' type='xs:string' use='required' />
    </xs:complexType>
  </xs:element>

  <!-- settings.xml: the crash flag and the recent files. -->
  <xs:element name='Settings'>
    <xs:complexType>
      <xs:sequence>
        <xs:element name='File' minOccurs='0' maxOccurs='unbounded'>
          <xs:complexType>
            <xs:attribute name='Path' type='xs:string' use='required' />
          </xs:complexType>
        </xs:element>
      </xs:sequence>
      <xs:attribute name='Crushed' type='xs:string' use='required' />
    </xs:complexType>
  </xs:element>

  <!-- One shape. Which attributes and children occur depends on Type:
       Path:       Stroke Color1 UID Z;                 Brush Points System
       Line:       Stroke UID Z;                        Brush Points
       Rectangle,
       Ellipse:    Stroke Color1 UID Z;                 Brush Coordinates System
       Text:       Font*, *ContentAlignment, Text UID Z; Brush Coordinates System
       ButtonLink: ButtonFilename Text Font* *ContentAlignment UID Z; Coordinates
       Image:      ImageFilename UID Z;                 Coordinates
       StackPanel: UID Color1;                          Renames
       Group:      UID Z;                               Coordinates Collection -->
  <xs:complexType name='ShapeType'>
    <xs:sequence>
      <xs:element name='Brush' minOccurs='0'>
        <xs:complexType>
          <xs:attribute name='Color1' type='xs:string' />
        </xs:complexType>
      </xs:element>
      <xs:element name='Coordinates' minOccurs='0'>
        <xs:complexType>
          <xs:attribute name='X' type='xs:string' use='required' />
          <xs:attribute name='Y' type='xs:string' use='required' />
          <xs:attribute name='Width' type='xs:string' use='required' />
          <xs:attribute name='Height' type='xs:string' use='required' />
          <xs:attribute name='Angle' type='xs:string' />
        </xs:complexType>
      </xs:element>
      <xs:element name='Points' minOccurs='0'>
        <xs:complexType>
          <xs:sequence>
            <xs:element name='Point' minOccurs='0' maxOccurs='unbounded'>
              <xs:complexType>
                <xs:attribute name='X' type='xs:string' use='required' />
                <xs:attribute name='Y' type='xs:string' use='required' />
              </xs:complexType>
            </xs:element>
          </xs:sequence>
        </xs:complexType>
      </xs:element>
      <xs:element name='System' minOccurs='0'>
        <xs:complexType>
          <xs:attribute name='CCAdr' type='xs:string' use='required' />
          <xs:attribute name='CSAdr' type='xs:string' use='required' />
          <xs:attribute name='PPAdr' type='xs:string' use='required' />
          <xs:attribute name='IO' type='xs:string' use='required' />
          <xs:attribute name='ID' type='xs:string' use='required' />
          <xs:attribute name='DevType' type='xs:string' use='required' />
          <xs:attribute name='CustomNames' type='xs:string' use='required' />
        </xs:complexType>
      </xs:element>
      <xs:element name='Renames' minOccurs='0'>
        <xs:complexType>
          <xs:sequence>
            <xs:element name='String' minOccurs='0' maxOccurs='unbounded'>
              <xs:complexType>
                <xs:attribute name='Name' type='xs:string' use='required' />
                <xs:attribute name='UID' type='xs:string' use='required' />
              </xs:complexType>
            </xs:element>
          </xs:sequence>
        </xs:complexType>
      </xs:element>
      <xs:element name='Collection' minOccurs='0'>
        <xs:complexType>
          <xs:sequence>
            <xs:element name='Shape' type='ShapeType' minOccurs='0' maxOccurs='unbounded' />
          </xs:sequence>
        </xs:complexType>
      </xs:element>
    </xs:sequence>
    <xs:attribute name='Type' type='xs:string' use='required' />
    <xs:attribute name='UID' type='xs:string' use='required' />
    <xs:attribute name='Z' type='xs:string' />
    <xs:attribute name='Stroke' type='xs:string' />
    <xs:attribute name='Color1' type='xs:string' />
    <xs:attribute name='FontFamily' type='xs:string' />
    <xs:attribute name='FontSize' type='xs:string' />
    <xs:attribute name='FontWeight' type='xs:string' />
    <xs:attribute name='FontStyle' type='xs:string' />
    <xs:attribute name='HorizontalContentAlignment' type='xs:string' />
    <xs:attribute name='VerticalContentAlignment' type='xs:string' />
    <xs:attribute name='Text' type='xs:string' />
    <xs:attribute name='ImageFilename' type='xs:string' />
    <xs:attribute name='ButtonFilename' type='xs:string' />
  </xs:complexType>

</xs:schema>";
    }
}
