/*
 * Shows a full-screen guided tour with four steps. Step 0 is a centered welcome box, and steps 1
 * to 3 each highlight a button with an arrow and a description box below it. The host calls
 * SetButtonPositions to lay out steps 1 to 3 from button coordinates, then StartTutorial to show
 * the overlay. Next and Previous move _currentStep, and ShowStep swaps the visible step canvas and
 * moves HighlightRect. Finish and Skip both hide the overlay and raise TutorialCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// TutorialOverlay.xaml 的互動邏輯
    /// </summary>
    public partial class TutorialOverlay : UserControl
    {
        /// <summary>
        /// Raised the same way whether the user finished or skipped, with EventArgs.Empty, so
        /// handlers cannot tell the two apart.
        /// </summary>
        public event EventHandler? TutorialCompleted;

        /// <summary>
        /// Kept between 0 and LastStep by the Next and Previous handlers, and reset to 0 by
        /// StartTutorial.
        /// </summary>
        private int _currentStep = 0;
        /// <summary>
        /// There are four steps, 0 to 3.
        /// </summary>
        private const int LastStep = 3;

        public TutorialOverlay()
        {
            InitializeComponent();
            this.SizeChanged += TutorialOverlay_SizeChanged;
        }

        private void TutorialOverlay_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 更新畫布大小
            FullScreenRect.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);

            // 重新計算歡迎視窗位置（無箭頭）
            if (Step0Box != null && e.NewSize.Width > 0 && e.NewSize.Height > 0)
            {
                // Centers a 500 by 400 area. For example, a 1200 by 800 overlay puts the welcome
                // box at left 350 and top 200.
                Canvas.SetLeft(Step0Box, (e.NewSize.Width - 500) / 2);
                Canvas.SetTop(Step0Box, (e.NewSize.Height - 400) / 2);
            }
        }

        /// <summary>
        /// 開始導覽教學
        /// </summary>
        public void StartTutorial()
        {
            _currentStep = 0;
            this.OverlayGrid.Visibility = Visibility.Visible;
            ShowStep(_currentStep);
        }

        /// <summary>
        /// 設定三個按鈕的位置與尺寸
        /// </summary>
        public void SetButtonPositions(
            Point autoCleanPos, Size autoCleanSize,
            Point aiScanPos, Size aiScanSize,
            Point aiMigrationPos, Size aiMigrationSize)
        {
            // Must run before steps 1 to 3 are shown, because UpdateHighlightRect reads the Canvas
            // position and size written to each step border here.
            UpdateStepPosition(Step1Border, Step1Arrow, Step1Box, autoCleanPos, autoCleanSize.Width, autoCleanSize.Height);
            UpdateStepPosition(Step2Border, Step2Arrow, Step2Box, aiScanPos, aiScanSize.Width, aiScanSize.Height);
            UpdateStepPosition(Step3Border, Step3Arrow, Step3Box, aiMigrationPos, aiMigrationSize.Width, aiMigrationSize.Height);
        }

        /// <summary>
        /// 更新單一步驟的位置
        /// </summary>
        private void UpdateStepPosition(Border border, System.Windows.Shapes.Path arrow, Border box, Point buttonPos, double width, double height)
        {
            // 設定透明區域
            Canvas.SetLeft(border, buttonPos.X);
            Canvas.SetTop(border, buttonPos.Y - 31); // 按鈕上移 31 像素
            border.Width = width;
            border.Height = height;

            // 設定箭頭位置(在按鈕下方)
            Canvas.SetLeft(arrow, buttonPos.X + width / 2);
            // The arrow's left edge sits at the button's horizontal center. For a button at X 100
            // with width 200, the arrow's left is 200 and its top is 5 pixels below the button's
            // bottom.
            Canvas.SetTop(arrow, buttonPos.Y + height + 5);

            // 設定說明框位置(在箭頭下方)
            Canvas.SetLeft(box, buttonPos.X);
            Canvas.SetTop(box, buttonPos.Y + height + 60);

            // 確保說明框不會超出畫布右側
            if (buttonPos.X + 400 > this.ActualWidth)
            {
                // Pulls the description box left when its assumed 400-pixel width would overflow.
                // With ActualWidth 1000 and button X 700, 1100 exceeds 1000, so the box moves to
                // 580.
                Canvas.SetLeft(box, this.ActualWidth - 420);
            }
        }

        private void ShowStep(int step)
        {
            // Exactly one step canvas is visible for indexes 0 to 3.
            Step0Canvas.Visibility = step == 0 ? Visibility.Visible : Visibility.Collapsed;
            Step1Canvas.Visibility = step == 1 ? Visibility.Visible : Visibility.Collapsed;
            Step2Canvas.Visibility = step == 2 ? Visibility.Visible : Visibility.Collapsed;
            Step3Canvas.Visibility = step == 3 ? Visibility.Visible : Visibility.Collapsed;

            // 更新運算式路徑的挖空區域
            if (step >= 1 && step <= 3)
            {
                UpdateHighlightRect(step);
            }
            else
            {
                // Step 0 (歡迎) 不需要挖空，移到畫面外
                HighlightRect.Rect = new Rect(-1000, -1000, 1, 1);
            }
        }

        private void UpdateHighlightRect(int step)
        {
            Border? targetBorder = step switch
            {
                1 => Step1Border,
                2 => Step2Border,
                3 => Step3Border,
                _ => null
            };

            if (targetBorder != null)
            {
                // Uses the values set by UpdateStepPosition. A border at (100, 69) sized 200 by 50
                // yields a highlight of (95, 64, 210, 60).
                double left = Canvas.GetLeft(targetBorder);
                double top = Canvas.GetTop(targetBorder);
                double width = targetBorder.Width;
                double height = targetBorder.Height;

                // 增加一點邊距讓高亮框比按鈕稍大
                double padding = 5;

                HighlightRect.Rect = new Rect(
                    left - padding,
                    top - padding,
                    width + padding * 2,
                    height + padding * 2);
            }
        }

        // === 導覽控制按鈕事件 ===

        private void NextStep_Click(object sender, RoutedEventArgs e)
        {
            if (_currentStep < LastStep) // 最後一步是 3 (0歡迎, 1自動清理, 2AI掃描, 3AI遷移)
            {
                _currentStep++;
                ShowStep(_currentStep);
            }
        }

        private void PreviousStep_Click(object sender, RoutedEventArgs e)
        {
            // Back on the welcome step does nothing, and Next past LastStep is likewise ignored
            // rather than wrapping.
            if (_currentStep > 0)
            {
                _currentStep--;
                ShowStep(_currentStep);
            }
        }

        private void FinishTutorial_Click(object sender, RoutedEventArgs e)
        {
            CompleteTutorial();
        }

        private void SkipTutorial_Click(object sender, RoutedEventArgs e)
        {
            CompleteTutorial();
        }

        private void CompleteTutorial()
        {
            // The overlay is hidden before the event fires, so handlers already see it collapsed.
            // StartTutorial can show it again from step 0.
            this.OverlayGrid.Visibility = Visibility.Collapsed;
            TutorialCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
