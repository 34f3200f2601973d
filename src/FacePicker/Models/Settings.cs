/*
 * Holds the application's settings as one cached instance that the settings property loads from an
 * XML file in the per-user folder on first access, seeding that file from a copy beside the
 * executable when it is missing. If loading fails, the user is warned, an existing file is backed
 * up, and defaults are saved and used. After loading, the XML of the whole object and of
 * TrimingSettingItems is kept as text; Changed and TrimingParameterChanged serialize again and
 * compare with that text. Save overwrites the file and clears the cache, so the next access
 * reloads and retakes both snapshots. Properties marked XmlIgnore stay out of the file, and three
 * of them read Properties.Settings.Default on each access.
 */
using CSCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace FacePicker.Models
{
    /// <summary>
    /// 設定値を保持するクラス。
    /// シリアライズ対象とする。
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// 自分自身のインスタンス
        /// </summary>
        private static Settings _Instance;
        /// <summary>
        /// Xmlファイルのファイル名格納
        /// </summary>
        private static readonly string _ExePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        /// <summary>
        /// The settings file lives in the per-user folder from App.LocalUserAppDataPath. A file of
        /// the same name next to the executable serves only as a seed, copied in when the per-user
        /// file is missing.
        /// </summary>
        private static readonly string _AppDataPath = App.LocalUserAppDataPath;
        private static readonly string _XmlFileName = $@"facepickersettings.xml";
        private static readonly string _XmlFilePath = Path.Combine(_AppDataPath, _XmlFileName);

        /// <summary>
        /// Xmlシリアライズに失敗した時用の復帰ポイント
        /// </summary>
        [XmlIgnore]
        public string OriginalXmlString { get; set; }


        /// <summary>
        /// Xmlシリアライズに失敗した時用の復帰ポイント抽出情報
        /// </summary>
        [XmlIgnore]
        public string OriginalTrimingParameterXmlString { get; set; }

        /// <summary>
        /// 抽出サイズ調整パラメータ情報
        /// </summary>
        public ObservableCollection<TrimingParameter> TrimingSettingItems { get; set; }
            = new ObservableCollection<TrimingParameter>();
        /// <summary>
        /// 対象とするファイル拡張子
        /// </summary>

        [XmlIgnore]
        public List<string> AcceptFileKind
        {
            get
            {
                // The value is split on commas on every access, with no trimming, and a new list
                // is returned each time, so changing the list does not change the setting.
                return Properties.Settings.Default.AcceptFileKind.Split(',').ToList();
            }
        }
        /// <summary>
        /// 付加文字を、次のファイル名付与時に確認するかどうかを示す。
        /// </summary>
        public bool AdditionalFileNameStringConfirm { get; set; } = true;
        /// <summary>
        /// 付加文字を、次のファイル名付与時に確認する必要がないかどうか
        /// </summary>
        public bool AdditionalFileNameStringNoConfirm 
        {
            get
            {
                // Inverse view of AdditionalFileNameStringConfirm. Since it has a getter and a
                // setter, it is written to the XML as well, and setting either property keeps the
                // two consistent.
                return !AdditionalFileNameStringConfirm;
            }
            set
            {
                AdditionalFileNameStringConfirm = !value;
            }
        }
        /// <summary>
        /// 次に保存する時に付与する文字列
        /// </summary>
        public string AdditionalFileNameString { get; set; } = "";
        /// <summary>
        /// 現在保存画像へ変換する際に利用するDPI値
        /// </summary>
        public int CurrentDpi { get; set; } = 96;
        /// <summary>
        /// 認識精度向上のために、内部的に処理に利用する画像サイズ；大きければ精度UPするが、処理時間は伸びる。
        /// </summary>
        public int InternalImageSize { get; set; } = 1024;
        /// <summary>
        /// 画像認識に失敗した時対応のための、基準最低サイズ (倍率指定で表すもの…最大1.0)
        /// </summary>
        public double RecognizedFaceMinRatio { get; set; } = 0.3;
        /// <summary>
        /// 認識結果をさらに調整する場合にはこのプロパティの値を利用して描画を行なう。
        /// 顔認識で得られた矩形領域を1.2倍程度に拡大した矩形を描画する
        /// </summary>
        public double ExpandedRectRatio { get; set; } = 1.2;
        /// <summary>
        /// 保存画像を作る際、WEBで使う圧縮用画像を別途作成するための  
        /// 最小セットのプロパティも作っておくか。
        /// </summary>
        public double SaveImageMinSize { get; set; } = 64;
        /// <summary>
        /// 保存画像を作る際、WEBで使う圧縮用画像を別途作成するための
        /// 最大セットのプロパティも作っておくか。
        /// </summary>
        public double SaveImageMaxSize { get; set; } = 1024;
        /// <summary>
        /// Cvによる認識結果を使用する際に利用する、scaleFactorの値
        /// </summary>
        public double CvScaleFactor { get; set; } = 1.22;
        /// <summary>
        /// Cvによる認識結果を使用する際に利用する、MinNeighborの値
        /// </summary>
        public int CvMinNeighbors { get; set; } = 3;
        /// <summary>
        /// 画像認識を行なう際、最小に認識するサイズ。未指定時は自動算出
        /// </summary>
        public double? CvMinSize { get; set; } = null;
        /// <summary>
        /// 画像認識を行なう際、最大に認識するサイズ。未指定時は自動算出
        /// </summary>
        public double? CvMaxSize { get; set; } = null;
        /// <summary>
        /// 保存対象の解像度のリストを保持する
        /// </summary>
        [XmlIgnore]
        public List<int> DpiList
        {
            get
            {
                // Parsed from a comma-separated setting on each access, keeping its order; each
                // entry is converted with ToIntDef and 0.
                return Properties.Settings.Default.DpiList.Split(',').ToList().ConvertAll(x => x.ToIntDef(0));
            }
        }
        /// <summary>
        /// 格納するファイルの形式
        /// </summary>
        [XmlIgnore]
        public string SavedFileFormat
        {
            get
            {
                // SaveImage appends this directly after the base name, so it must include the
                // leading dot, for example .jpg.
                return Properties.Settings.Default.SavedFileFormat;
            }
        }

        /// <summary>
        /// シリアライズを利用した値の変更を検出する
        /// </summary>
        public bool Changed
        {
            get
            {
                // Serializes the current state and compares the text with the snapshot taken at
                // load, so changing a value back makes this false again. Changed has only a
                // getter, so XmlSerializer skips it and serializing here does not call it again.
                string xmlString = "";
                var xs = new XmlSerializer(typeof(Settings));
                using (StringWriter sw = new StringWriter())
                {
                    xs.Serialize(sw, this);
                    xmlString = sw.ToString();
                }
                if (xmlString != OriginalXmlString)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// シリアライズを利用した値の変更を検出する
        /// </summary>
        [XmlIgnore]
        public bool TrimingParameterChanged
        {
            get
            {
                string xmlString = "";
                // Same comparison limited to TrimingSettingItems, so a change to a trimming
                // parameter shows here as well as in Changed.
                var xs = new XmlSerializer(typeof(ObservableCollection<TrimingParameter>));
                using (StringWriter sw = new StringWriter())
                {
                    xs.Serialize(sw, TrimingSettingItems);
                    xmlString = sw.ToString();
                }
                if (xmlString != OriginalTrimingParameterXmlString)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// application構成、保存する。
        /// シリアライゼーションが失敗した時の復帰用にXMLの文字列を保持
        /// </summary>
        public static Settings settings
        {
            get
            {
                //　初インスタンス生成時にはXmlファイルを読込するイメージ
                if (_Instance == null)
                {
                    //　XMLファイルの定義を読み込む
                    XmlSerializer xs =
                        new XmlSerializer(typeof(Settings));
                    // When the per-user file is missing, the folder is created and the file next
                    // to the executable is copied in if present. If neither exists, opening the
                    // file below fails and the catch saves defaults.
                    if (!File.Exists(_XmlFilePath))
                    {
                        // フォルダがなければ作成
                        if ((!Directory.Exists(_AppDataPath)))
                        {
                            Directory.CreateDirectory(_AppDataPath);
                        } 

                        // i．exeの場所に設定ファイルが存在するかどうか
                        if (File.Exists(Path.Combine(_ExePath, _XmlFileName)))
                        {
                            // このファイルを対象の場所に複写する…かな…
                            File.Copy(Path.Combine(_ExePath, _XmlFileName), Path.Combine(_AppDataPath, _XmlFileName)); 
                        }
                    }
                    try
                    {
                        // Opened read-only; any failure to open or parse the file falls through to
                        // the catch.
                        using (FileStream fs = new System.IO.FileStream(_XmlFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            _Instance = (Settings)xs.Deserialize(fs);
                        }
                    }
                    catch (Exception)
                    {
                        // The message box blocks until the user dismisses it, so the user is told
                        // before the file is replaced.
                        System.Windows.MessageBox.Show("設定ファイルの読み込みが失敗しました。\r\n設定ファイルは初期化されます。", "エラー", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        // An unreadable file is kept as a backup; a missing one has nothing to keep.
                        if (File.Exists(_XmlFilePath))
                        {
                            File.Copy(_XmlFilePath, $"{_XmlFilePath}.{ DateTime.Now.Ticks }.bak");
                        }
                        // Save calls Refresh, which clears _Instance, so the defaults are cached
                        // only after they have been saved.
                        var defaults = new Settings();
                        defaults.Save();
                        _Instance = defaults;
                    }
                    // Snapshots are taken right after loading, so Changed and
                    // TrimingParameterChanged start as false. They are retaken only when the
                    // instance is loaded again after Refresh.
                    using (StringWriter sw = new StringWriter())
                    {
                        xs.Serialize(sw, _Instance);
                        _Instance.OriginalXmlString = sw.ToString();
                    }
                    // A second serializer records a snapshot of the trimming collection alone.
                    xs =  new XmlSerializer(typeof(ObservableCollection<TrimingParameter>));
                    using (StringWriter sw = new StringWriter())
                    {
                        xs.Serialize(sw, _Instance.TrimingSettingItems);
                        _Instance.OriginalTrimingParameterXmlString = sw.ToString();
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// まあさすがに外からインスタンス生成させるのはなぁ。
        /// </summary>
        private Settings()
        { 
        }
        /// <summary>
        /// インスタンスのコピーを作成する。
        /// </summary>
        /// <returns></returns>
        public Settings Clone()
        {
            // MemberwiseClone is shallow: the clone shares TrimingSettingItems and the snapshot
            // strings with the original, so changing a parameter in that collection through the
            // clone changes the original too.
            return (Settings)this.MemberwiseClone();
        }

        /// <summary>
        /// インスタンスを破棄する。
        /// </summary>
        public static void Refresh()
        {
            // The next access to settings reads the file again and takes new snapshots. Instances
            // obtained earlier keep their values and are no longer the cached one.
            _Instance = null;
        }

        /// <summary>
        /// 上書き保存。それ以外の保存はいらんだろう。
        /// </summary>
        public void Save()
        {
            // Writes this object, which need not be the cached one (a Clone, for example), and
            // then clears the cache so the next access reads back what was just written.
            XmlSerializer xs = new XmlSerializer(typeof(Settings));
            // Create overwrites the file, or makes it when it is missing.
            using (System.IO.FileStream fs = new System.IO.FileStream(_XmlFilePath, FileMode.Create))
            {
                xs.Serialize(fs, this);
            }
            Refresh();
        }
    }
}
