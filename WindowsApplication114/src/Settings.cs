/*
 * Settings dialog. Form1 creates it once, fills the controls in Form1_Load, shows it with
 * ShowDialog and reads the controls back only after OK. Form1 casts the SelectedIndex of
 * comboBox1..comboBox4 straight to the ioman enums AnswerType, FractionType, SysSettings and
 * CornerType, so their items follow the order of the enum values. comboBox5..comboBox8 list the
 * eight colour choices that menuItem2_Click maps, with index 0 for the system colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsApplication114
{
	/// <summary>
	/// Окно настроек
	/// </summary>
	public class Settings : Form
	{
		public NumericUpDown numericUpDown1;	// цифры после запятой
		public NumericUpDown numericUpDown3;	// размер шрифта
		public ComboBox comboBox9;	// авторасчёт: 0 выкл, 1 вкл
		public ComboBox comboBox1;	// AnswerType
		public ComboBox comboBox2;	// FractionType
		public ComboBox comboBox3;	// SysSettings
		public ComboBox comboBox4;	// CornerType
		public ComboBox comboBox5;	// цвет текста
		public ComboBox comboBox6;	// цвет выделенного текста
		public ComboBox comboBox7;	// цвет фона
		public ComboBox comboBox8;	// цвет выделения
		private Button button1;
		private Button button2;

		// y следующей строки
		private int rowY = 12;

		public Settings()
		{
			this.numericUpDown1 = new NumericUpDown();
			this.numericUpDown1.Minimum = 0;
			this.numericUpDown1.Maximum = 13;

			// Form1 never fills the font size, so it starts from the current value.
			this.numericUpDown3 = new NumericUpDown();
			this.numericUpDown3.Minimum = 6;
			this.numericUpDown3.Maximum = 72;
			this.numericUpDown3.Value = Math.Max(6, Math.Min(72, ioman.LangSelection.fontsize_ISO));

			this.comboBox9 = this.NewCombo("Выкл", "Вкл");
			this.comboBox1 = this.NewCombo("Все значения", "Действительные", "Мнимые", "Главное значение", "Любое");
			this.comboBox2 = this.NewCombo("Десятичные", "Дроби", "Авто");
			this.comboBox3 = this.NewCombo("Показывать повторы", "Без повторов");
			this.comboBox4 = this.NewCombo("Радианы", "Градусы");
			this.comboBox5 = this.NewColorCombo();
			this.comboBox6 = this.NewColorCombo();
			this.comboBox7 = this.NewColorCombo();
			this.comboBox8 = this.NewColorCombo();

			this.AddRow("Цифры после запятой", this.numericUpDown1);
			this.AddRow("Авторасчёт", this.comboBox9);
			this.AddRow("Размер шрифта", this.numericUpDown3);
			this.AddRow("Тип ответа", this.comboBox1);
			this.AddRow("Дроби", this.comboBox2);
			this.AddRow("Повторы в системах", this.comboBox3);
			this.AddRow("Углы", this.comboBox4);
			this.AddRow("Цвет текста", this.comboBox5);
			this.AddRow("Цвет выделенного текста", this.comboBox6);
			this.AddRow("Цвет фона", this.comboBox7);
			this.AddRow("Цвет выделения", this.comboBox8);

			this.button1 = new Button();
			this.button1.Text = "OK";
			this.button1.DialogResult = DialogResult.OK;
			this.button1.Location = new Point(184, this.rowY + 8);
			this.button1.Size = new Size(75, 23);

			this.button2 = new Button();
			this.button2.Text = "Отмена";
			this.button2.DialogResult = DialogResult.Cancel;
			this.button2.Location = new Point(265, this.rowY + 8);
			this.button2.Size = new Size(75, 23);

			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;

			this.ClientSize = new Size(352, this.rowY + 8 + 23 + 12);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Настройки";
		}

		// подпись слева, элемент справа, следующая строка ниже
		private void AddRow(string text, Control ctrl)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(12, this.rowY + 3);
			label.Size = new Size(170, 20);
			ctrl.Location = new Point(190, this.rowY);
			ctrl.Size = new Size(150, 21);
			this.Controls.Add(label);
			this.Controls.Add(ctrl);
			this.rowY += 27;
		}

		private ComboBox NewCombo(params string[] items)
		{
			ComboBox cb = new ComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.Items.AddRange(items);
			return cb;
		}

		// порядок как в menuItem2_Click: 0 системный, 1..7 постоянные цвета
		private ComboBox NewColorCombo()
		{
			return this.NewCombo("Системный", "Чёрный", "Белый", "Красный", "Зелёный", "Синий", "Жёлтый", "Серый");
		}
	}
}
