# Creates the desktop shortcut of the installed app for all users.
$package = Get-AppxPackage -Name "*Dalmenix*" | Select-Object -First 1
$appId = (Get-AppxPackageManifest $package).Package.Applications.Application.Id
$shell = New-Object -ComObject WScript.Shell
$shortcut = $shell.CreateShortcut("C:\Users\Public\Desktop\Dalmenix_3.0.1.lnk")
$shortcut.TargetPath = "shell:AppsFolder\$($package.PackageFamilyName)!$appId"
$shortcut.Save()
