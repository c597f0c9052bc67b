using System.Windows.Controls;

namespace VisualEditor
{
    /// <summary>
    /// Рамка, содержащая изображение (Child - Image).
    /// </summary>
    public class ImageBorder : Border
    {
    }

    /// <summary>
    /// Рамка, содержащая кнопку-ссылку (Child - System.Windows.Controls.Button).
    /// </summary>
    public class ButtonLinkBorder : Border
    {
    }

    /// <summary>
    /// Рамка группы фигур (Child - отключенный Canvas с элементами группы).
    /// </summary>
    public class GroupBorder : Border
    {
    }
}
